/*
 * Turns a menu option into the selection control style that a bound list shows for it.
 */
using System;
using System.Globalization;
using AppCore.ViewModels.Adapters;
using MvvmCross.Converters;

namespace AppCore.Converters
{
    public class BindableOptionSelectionStyleValueConverter : MvxValueConverter<IMenuOption, SelectionStyle>
    {
        /// <summary>
        /// Only a non-null single-selection option yields RadioButton; null and multi-selection
        /// options both yield CheckBox.
        /// </summary>
        protected override SelectionStyle Convert(IMenuOption value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null option falls back to Multiple.
            return (value != null && value.IsSingleSelection) ? SelectionStyle.RadioButton : SelectionStyle.CheckBox;
        }
    }
}
