/*
 * Inserts a decimal coupon discount into the localized "Basket_CouponDiscount" template with
 * string.Format, so any currency formatting comes from the template's placeholder.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;

namespace AppCore.Converters
{
    public class CouponDiscountValueConverter : LanguageValueConverterBase<decimal, string>
    {
        public CouponDiscountValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {

        }

        protected override string Convert(decimal value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(Language.GetText("Basket_CouponDiscount"), value);
        }
    }
}
