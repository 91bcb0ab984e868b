/*
 * Visible only for strings that the base rule treats as true: text that parses as false collapses,
 * blank text collapses, and any other text shows. Non-strings always collapse.
 */
using System.Globalization;
using AppCore.ViewModels.Adapters.Checkout;
using MvvmCross.UI;

namespace AppCore.Converters
{
	public class StringVisibilityValueConverter : VisibilityValueConverterBase
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
		    return value is string && IsATrueValue(value, parameter, true) ? MvxVisibility.Visible : MvxVisibility.Collapsed;
		    }
    }
}
