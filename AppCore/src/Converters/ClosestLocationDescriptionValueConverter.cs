/*
 * Formats the closest location's Distance into the localized
 * "Converter_ClosestLocationDescription" template, and returns an empty string when no restaurant
 * is bound.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class ClosestLocationDescriptionValueConverter : LanguageValueConverterBase<Restaurant, string>
    {
        public ClosestLocationDescriptionValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {

        }

        protected override string Convert(Restaurant value, Type targetType, object parameter, CultureInfo culture)
        {
            // Distance is passed to string.Format unchanged, so any rounding or units come from
            // the template's placeholder.
            return value == null
                ? string.Empty
                : string.Format(Language.GetText("Converter_ClosestLocationDescription"), value.Distance);
        }
    }
}
