/*
 * Newtonsoft.Json converter for decimal prices; it reads numbers or dollar-prefixed strings and
 * writes the value unchanged.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace MibeRex.Converters
{
    /// <summary>
    /// Reads a price given as a number or as a string such as "$1.50" into a decimal.
    /// </summary>
    public class PriceStringConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A null token reads as zero, not as a missing value.
            if (reader.Value == null)
                return 0m;
            if (reader.Value is string text)
                return decimal.Parse(text.Trim().TrimStart('$'), NumberStyles.Number, CultureInfo.InvariantCulture);
            return Convert.ToDecimal(reader.Value, CultureInfo.InvariantCulture);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(decimal);
        }
    }
}
