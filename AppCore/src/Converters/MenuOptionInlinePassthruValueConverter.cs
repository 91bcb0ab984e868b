/*
 * Ignores the bound selection and returns the converter parameter as an IMenuOptionInline, or null
 * when it is not one.
 */
using MvvmCross.Converters;
using AppCore.Configuration;
using AppCore.ViewModels.Adapters;
using System.Globalization;
using System;

namespace AppCore.Converters
{
    public class MenuOptionInlinePassthruValueConverter : MvxValueConverter<InlineOptionSelection, IMenuOptionInline>
    {
        protected override IMenuOptionInline Convert(InlineOptionSelection value, Type targetType, object parameter, CultureInfo culture)
        {
            return parameter as IMenuOptionInline;
        }
    }
}
