/*
 * Titles the coupon row. Without a coupon code it shows the localized "Basket_Redeem" text;
 * otherwise it shows the code, followed by the discount in currency format when the discount is
 * positive.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class CouponTitleValueConverter : LanguageValueConverterBase<Basket, string>
    {
        public CouponTitleValueConverter(IMvxLanguageBinder language) : base(language)
        {

        }

        protected override string Convert(Basket value, Type targetType, object parameter, CultureInfo culture)
        {
            var code = value?.Coupon?.CouponCode;
            if (string.IsNullOrEmpty(code))
                return Language.GetText("Basket_Redeem");

            // Code "SAVE5" with a discount of 5 gives "SAVE5: " followed by 5 formatted as
            // currency in the current culture. A zero or negative discount leaves the code alone.
            if (value.CouponDiscount > decimal.Zero)
                return $"{code}: {value.CouponDiscount:C}";

            return code;
        }
    }
}
