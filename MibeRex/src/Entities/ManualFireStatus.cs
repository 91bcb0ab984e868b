/*
 * Wraps a manual fire outcome as a lowercased string with implicit string conversions. It
 * compares, hashes and prints by that string.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class ManualFireStatus
    {
        private readonly string _value;

        public const string Fired = "fired";
        /// <summary>
        /// Spelled with two l's, so "canceled" does not equal this constant, even after
        /// lowercasing.
        /// </summary>
        public const string Cancelled = "cancelled";
        public const string Error = "error";
        public const string AlreadyFired = "alreadyfired";


        [JsonConstructor]
        public ManualFireStatus(string value)
        {
            // Input such as "AlreadyFired" is lowercased to "alreadyfired" and then equals the
            // AlreadyFired constant.
            _value = value?.ToLower();
        }

        public static implicit operator string(ManualFireStatus status) => status?._value;

        public static implicit operator ManualFireStatus(string status) => new ManualFireStatus(status);

        public static bool operator ==(ManualFireStatus obj1, ManualFireStatus obj2) => obj1?._value == obj2?._value;
        public static bool operator !=(ManualFireStatus obj1, ManualFireStatus obj2) => obj1?._value != obj2?._value;

        /// <summary>
        /// The string side is compared as is, so it must be lowercase to match.
        /// </summary>
        public static bool operator ==(ManualFireStatus obj1, string obj2) => obj1?._value == obj2;
        public static bool operator !=(ManualFireStatus obj1, string obj2) => obj1?._value != obj2;

        public override string ToString() => _value;

        public override bool Equals(object obj)
        {
            if (!(obj is ManualFireStatus m)) return false;

            return _value == m?._value;
        }

        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
    }
}
