/*
 * Named calendar of time ranges; CalendarType is read and written under the JSON name "type".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class RestaurantCalendar
    {
        [JsonProperty("type")]
        public CalendarType CalendarType { get; set; }

        public IList<TimeRange> Ranges { get; set; }

        public string Label { get; set; }
    }
}
