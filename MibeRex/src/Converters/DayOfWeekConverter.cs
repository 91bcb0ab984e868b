/*
 * Writes a DayOfWeek as its lowercase three-letter prefix and reads that form back through a
 * lookup table built once from the enum, so Saturday round-trips as "sat".
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeRex.Converters
{
    class DayOfWeekConverter : JsonConverter
    {
        /// <summary>
        /// Each key is the first three letters of a lowercased day name; the seven prefixes all
        /// differ, so ToDictionary never meets a duplicate key.
        /// </summary>
        private static readonly IDictionary<string, DayOfWeek> ConversionMap =
            Enum.GetValues(typeof(DayOfWeek))
                .Cast<DayOfWeek>()
                .ToDictionary(day => day.ToString().ToLowerInvariant().Substring(0, 3), day => day);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteValue(((DayOfWeek)value).ToString().ToLowerInvariant().Substring(0, 3));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // A null or non-string token gives null; other text is lowercased before lookup, so
            // "SAT" maps to Saturday but "saturday" throws KeyNotFoundException.
            if (reader.Value == null || reader.ValueType != typeof(string)) return null;
            return ConversionMap[reader.Value.ToString().ToLowerInvariant()];
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DayOfWeek);
        }
    }
}
