/*
 * One span of a restaurant calendar: start, end and its weekday.
 */
using System;

namespace MibeRex.Entities
{
    public class TimeRange
    {
        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public DayOfWeek Weekday { get; set; }
    }
}
