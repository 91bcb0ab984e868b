/*
 * Shows an element only when localized text exists for a key. The value must be a ViewModelBase,
 * the parameter must be non-null, and the text looked up for the parameter's string must not be
 * blank or whitespace.
 */
using System.Globalization;
using MvvmCross.UI;
using AppCore.ViewModels.Base;

namespace AppCore.Converters
{
    public class LanguageVisibilityConverter : VisibilityValueConverterBase
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            ViewModelBase viewModel = value as ViewModelBase;
            if (viewModel == null || parameter == null)
                return MvxVisibility.Collapsed;

            string localizedValue = viewModel.Language.GetText(parameter.ToString());
            return string.IsNullOrWhiteSpace(localizedValue) ? MvxVisibility.Collapsed : MvxVisibility.Visible;
        }
    }
}
