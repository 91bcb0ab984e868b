/*
 * Shows the element when the bound value is not true. IsATrueValue is called with true as the
 * default, and a true result gives Collapsed.
 */
using System;
using System.Globalization;
using MvvmCross.UI;

namespace AppCore.Converters
{
    public class InvertedVisibilityValueConverter : VisibilityValueConverterBase
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            return IsATrueValue(value, parameter, true) ? MvxVisibility.Collapsed : MvxVisibility.Visible;
        }
    }
}
