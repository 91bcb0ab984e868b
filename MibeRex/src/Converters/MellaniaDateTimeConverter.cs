/*
 * Newtonsoft.Json converter for DateTime and DateTime? using one fixed pattern with the invariant
 * culture; it writes formatted strings and reads either dates the reader has already parsed or
 * strings.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace MibeRex.Converters
{
    /// <summary>
    /// Reads and writes the API's local times, in the form "yyyyMMdd HH:mm".
    /// </summary>
    internal class MellaniaDateTimeConverter : JsonConverter
    {
        public const string Format = "yyyyMMdd HH:mm";

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
                writer.WriteNull();
            else
                writer.WriteValue(((DateTime) value).ToString(Format, CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The reader may already have turned the token into a DateTime, which is returned
            // unchanged.
            if (reader.Value is DateTime dateTime)
                return dateTime;
            var text = reader.Value as string;
            if (string.IsNullOrWhiteSpace(text))
                return objectType == typeof(DateTime) ? (object) default(DateTime) : null;
            // Text not in the exact pattern falls back to a general invariant-culture parse, which
            // throws FormatException if it also fails.
            return DateTime.TryParseExact(text, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
                ? parsed
                : DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
        }
    }
}
