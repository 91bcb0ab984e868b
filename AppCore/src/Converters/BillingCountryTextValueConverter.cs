/*
 * Expands a billing country string to its full name through GetFullCountryName. Null, empty or
 * non-string values give an empty string.
 */
using System;
using MvvmCross.Converters;
using System.Globalization;
using AppCore.Extensions;

namespace AppCore.Converters
{
    public class BillingCountryTextValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var country = value as string;
            if (string.IsNullOrEmpty(country))
                return string.Empty;

            return country.GetFullCountryName();
        }
    }
}
