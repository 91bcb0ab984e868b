/*
 * Wraps a time-mode string lowercased by the only constructor; equality operators, Equals and
 * GetHashCode compare that stored value, and implicit conversions move between it and string.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class TimeMode
    {
        private readonly string _value;

        /// <summary>
        /// Constants are lowercase so they match wrapped values: "ASAP" wraps to "asap" and equals
        /// TimeMode.ASAP.
        /// </summary>
        public const string ASAP = "asap";
        public const string Advance = "advance";
        public const string ManualFire = "manualfire";

        [JsonConstructor]
        public TimeMode(string value)
        {
            _value = value?.ToLower();
        }

        public static implicit operator string(TimeMode timeMode)
        {
            return timeMode?._value;
        }

        public static implicit operator TimeMode(string timeMode)
        {
            return new TimeMode(timeMode);
        }

        public static bool operator ==(TimeMode obj1, TimeMode obj2)
        {
            return obj1?._value == obj2?._value;
        }

        public static bool operator !=(TimeMode obj1, TimeMode obj2)
        {
            return obj1?._value != obj2?._value;
        }

        public static bool operator ==(TimeMode obj1, string obj2)
        {
            // The string side is compared as written, so mode == "Advance" is false.
            return obj1?._value == obj2;
        }

        public static bool operator !=(TimeMode obj1, string obj2)
        {
            return obj1?._value != obj2;
        }

        public override string ToString()
        {
            return _value;
        }

        public override bool Equals(object obj)
        {
            var item = obj as TimeMode;

            // Accepts only TimeMode; Equals("asap") returns false even when == "asap" is true.
            return !(item is null) && _value == item?._value;
        }

        public override int GetHashCode()
        {
            return _value?.GetHashCode() ?? 0;
        }
    }
}
