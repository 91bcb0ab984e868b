/*
 * Inverts LanguageVisibilityConverter, but a value that is not a ViewModelBase stays Collapsed.
 * For a view model with a null parameter, the base gives Collapsed, so this returns Visible.
 */
using System;
using System.Globalization;
using MvvmCross.UI;
using AppCore.ViewModels.Base;

namespace AppCore.Converters
{
    public class InvertedLanguageVisibilityConverter : LanguageVisibilityConverter
    {
        protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
        {
            if (!(value is ViewModelBase))
                return MvxVisibility.Collapsed;

            return base.Convert(value, parameter, culture) == MvxVisibility.Collapsed ? MvxVisibility.Visible : MvxVisibility.Collapsed;
        }
    }
}
