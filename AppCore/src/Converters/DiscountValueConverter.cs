/*
 * Shows a price as a discount by putting a minus sign before PriceValueConverter's formatted text,
 * so "$2.00" becomes "-$2.00". When the base result is not a string, it returns null.
 */
using System;
using MvvmCross.Converters;
using MvvmCross.Localization;
using System.Globalization;

namespace AppCore.Converters
{
    public class DiscountValueConverter : PriceValueConverter
    {
        public DiscountValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {

        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var formattedPrice = base.Convert(value, targetType, parameter, culture) as string;
            return formattedPrice != null ? "-" + formattedPrice : formattedPrice;
        }
    }
}
