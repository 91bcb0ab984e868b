/*
 * Date and time helpers for rounding to minute intervals, finding a week's Sunday, describing and
 * testing opening-hour ranges, and converting between DateTime and Unix milliseconds. The rounding
 * helpers build new DateTime values from the parts, so their results have Kind Unspecified.
 * minutesInterval must not be zero, because the remainder operations would throw
 * DivideByZeroException.
 */
using System;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Adapters;
using MibeRex.Entities;

namespace AppCore.Extensions
{
    public static class TimeExtensions
    {
        public const int None = 0;

        public static DateTime ToNearestMinuteInterval(this DateTime dateTime, int minutesInterval, RoundingMode mode = RoundingMode.Auto)
        {
            switch (mode)
            {
                case RoundingMode.Up:
                    return RoundUpToNearestMinuteInterval(dateTime, minutesInterval);

                case RoundingMode.Down:
                    return RoundDownToNearestMinuteInterval(dateTime, minutesInterval);

                case RoundingMode.Auto:
                default:
                    // Example with 15: mid is 7, so remainders 0 to 7 round down and 8 to 14 round
                    // up; 10:07 gives 10:00 and 10:08 gives 10:15. Seconds do not affect the
                    // choice.
                    var mid = minutesInterval / 2; // Round to nearest will round to whichever interval is closest.
                    return ((dateTime.Minute % minutesInterval) <= mid) ? RoundDownToNearestMinuteInterval(dateTime, minutesInterval) : RoundUpToNearestMinuteInterval(dateTime, minutesInterval);
            }
        }

        private static DateTime RoundUpToNearestMinuteInterval(this DateTime dateTime, int minutesInterval)
        {
            var dt = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0);
            // Leftover seconds or milliseconds push the time to the next whole minute before it is
            // aligned. Example with 15: 10:15:00 stays, while 10:15:01 becomes 10:16 and then
            // 10:30.
            if (dateTime.Second != 0 || dateTime.Millisecond != 0) dt = dt.AddMinutes(1);

            // The outer remainder makes an already aligned minute add zero instead of a full
            // interval.
            var delta = (minutesInterval - (dt.Minute % minutesInterval)) % minutesInterval;
            return dt.AddMinutes(delta);
        }

        private static DateTime RoundDownToNearestMinuteInterval(this DateTime dateTime, int minutesInterval)
        {
            var dt = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0);
            dt.AddMilliseconds(-dt.Millisecond);
            // Example with 15: 10:29:45 is cut to 10:29, and subtracting 14 minutes gives 10:15.
            var delta = -(dt.Minute % minutesInterval);
            return dt.AddMinutes(delta);
        }

        public static DateTime StartOfWeek(this DateTime start)
        {
            // Walks back one day at a time, so a Sunday input returns its own date at midnight.
            while (start.DayOfWeek != DayOfWeek.Sunday)
            {
                start = start.AddDays(-1);
            }

            return start.Date;
        }

        public static string GetRangeSummary(this TimeRange range)
        {
            // The checks run in this order because a midnight-to-midnight range would also match
            // the "Midnight" case. Example: 17:00 to the next day's 00:00 gives "5:00 PM -
            // Midnight"; the AM/PM designator follows the current culture.
            if (range.Start == range.End)
            {
                return "Closed";
            }

            if (range.Start == range.Start.Date && range.End == range.Start.AddDays(1))
            {
                return "Open all day";
            }

            if (range.End == range.Start.Date.AddDays(1))
            {
                return $"{range.Start:h:mm tt} - Midnight";
            }

            return $"{range.Start:h:mm tt} - {range.End:h:mm tt}";
        }

        public static bool IsInTimeRange(this DateTime timeWanted, TimeRange range)
        {
            // A range whose start equals its end, which GetRangeSummary shows as "Closed", never
            // contains a time here.
            var isOpenForAll = range.Start == range.End;

            if (range.Weekday != timeWanted.DayOfWeek || isOpenForAll)
            {
                return false;
            }

            // The wanted time of day is placed on the range's start date when the weekdays match,
            // and otherwise on its end date, so a range that crosses midnight is compared on the
            // right calendar day. Milliseconds are dropped, and both bounds are inclusive.
            var date = timeWanted.DayOfWeek == range.Start.DayOfWeek
                ? new DateTime(range.Start.Year, range.Start.Month, range.Start.Day,
                    timeWanted.Hour, timeWanted.Minute, timeWanted.Second)
                : new DateTime(range.End.Year, range.End.Month, range.End.Day,
                    timeWanted.Hour, timeWanted.Minute, timeWanted.Second);

            return date >= range.Start && date <= range.End;
        }

        public static long ToUnixMilliseconds(this DateTime dateTime)
        {
            var utcDate = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
            // ToUniversalTime treats an Unspecified kind as local time, and the cast truncates
            // fractional milliseconds.
            var dt = dateTime.ToUniversalTime();
            return (long)(dt - utcDate).TotalMilliseconds;
        }

        public static DateTime ToDateTime(this long milliseconds)
        {
            // The UTC result is converted to local time, so the result is local.
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddMilliseconds(milliseconds).ToLocalTime();
        }
    }
}
