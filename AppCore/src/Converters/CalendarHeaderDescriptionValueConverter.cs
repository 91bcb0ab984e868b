/*
 * Builds the hours header. It shows the localized "VendorInfo_Hours" text alone, or prefixes it
 * with the label of the only hours summary when exactly one summary exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AppCore.Data.Entities;
using AppCore.Extensions;
using MvvmCross.Localization;

namespace AppCore.Converters
{
    public class CalendarHeaderDescriptionValueConverter : LanguageValueConverterBase<IList<RestaurantHoursSummary>, string>
    {
        public CalendarHeaderDescriptionValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {

        }

        protected override string Convert(IList<RestaurantHoursSummary> hours, Type targetType, object parameter, CultureInfo culture)
        {
            var defaultText = Language.GetText("VendorInfo_Hours");

            // Null, empty or multi-entry lists use the plain text. A single entry labelled "Lunch"
            // gives "Lunch " followed by that text.
            return hours.IsNullOrEmpty() || hours.Count() > 1
                ? defaultText
                : hours.First().Label + " " + defaultText;
        }
    }
}
