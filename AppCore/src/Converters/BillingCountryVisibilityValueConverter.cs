/*
 * Shows the bound element only when the value is a list of strings with more than one entry. A
 * single entry, an empty list, null or any other type collapses it.
 */
using System;
using System.Collections.Generic;
using AppCore.Extensions;
using MvvmCross.UI;
using System.Globalization;
using MvvmCross.Converters;

namespace AppCore.Converters
{
    public class BillingCountryVisibilityValueConverter : VisibilityValueConverterBase
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            var countries = value as IList<string>;
            if (!countries.IsNullOrEmpty() && countries.Count > 1)
                return MvxVisibility.Visible;

            return MvxVisibility.Collapsed;
        }
    }
}
