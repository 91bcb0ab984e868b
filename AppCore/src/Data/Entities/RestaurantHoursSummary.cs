/*
 * Builds a per-weekday summary of a restaurant calendar for display. Ranges are grouped by
 * weekday, sorted by start and then end, and rendered with GetRangeSummary. Weekdays with no range
 * get a single "Closed" entry. The dictionary is then rebuilt in DayOfWeek order, Sunday first,
 * and a label is chosen from the calendar. The constructor resolves the language binder from the
 * MvvmCross container, so the container must be ready before construction.
 */
using AppCore.Data.Exceptions;
using AppCore.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Humanizer;
using MvvmCross;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Data.Entities
{
    public class RestaurantHoursSummary
    {
        private readonly IMvxLanguageBinder Language;

        public CalendarType CalendarType { get; private set; }
        public Dictionary<DayOfWeek, List<string>> Days { get; private set; }
        public string Label { get; private set; }

        public RestaurantHoursSummary(RestaurantCalendar calendar)
        {
            Language = Mvx.Resolve<IMvxLanguageBinder>();
            CalendarType = calendar.CalendarType;
            // A null Ranges list counts as empty, so all seven days come out "Closed". Example:
            // Monday ranges starting at 17:00 and 11:00 are listed with 11:00 first.
            Days = (calendar.Ranges ?? new List<TimeRange>()).GroupBy(range => range.Weekday)
                .Select(days => new {Weekday = days.Key, Ranges = days.OrderBy(range => range.Start).ThenBy(range => range.End).Select(range => range.GetRangeSummary()).ToList()})
                .ToDictionary(day => day.Weekday, day => day.Ranges);

            foreach (var day in Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().Except(Days.Keys))
                Days[day] = new List<string> {"Closed"};

            // Entries are re-added in key order because the missing days were appended after the
            // days that had ranges.
            Days = Days.OrderBy(day => day.Key).ToDictionary(k => k.Key, v => v.Value);

            Label = GetLabel(calendar);
        }

        private string GetLabel(RestaurantCalendar calendar)
        {
            // A non-blank label from the calendar wins over any type-based text.
            if (!string.IsNullOrWhiteSpace(calendar.Label))
                return calendar.Label;

            // Matching uses the lower-cased enum name, so the member's casing does not matter.
            // Delivery and dispatch share one text, and any other type is turned into readable
            // words by Humanizer.
            switch (calendar.CalendarType.ToString().ToLower())
            {
                case "curbsidepickup":
                    return Language.GetText("MibeRex_Entity_CalendarType_Curbside");
                case "delivery":
                case "dispatch":
                    return Language.GetText("MibeRex_Entity_CalendarType_DeliveryOrDispatch");
                case "business":
                    return Language.GetText("MibeRex_Entity_CalendarType_Business");
                case "drivethru":
                    return Language.GetText("MibeRex_Entity_CalendarType_DriveThru");
                case "dinein":
                    return Language.GetText("MibeRex_Entity_CalendarType_DineIn");
                default:
                    return calendar.CalendarType.ToString().Humanize();
            }
        }
    }
}
