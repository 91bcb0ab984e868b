/*
 * Maps the shared truthiness rule to Visible or Collapsed; non-null values of unrecognized types
 * count as visible through the true default.
 */
using System.Globalization;
using MvvmCross.UI;

namespace AppCore.Converters
{
	public class VisibilityValueConverter : VisibilityValueConverterBase
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
		    return IsATrueValue(value, parameter, true) ? MvxVisibility.Visible : MvxVisibility.Collapsed;
        }
    }
}
