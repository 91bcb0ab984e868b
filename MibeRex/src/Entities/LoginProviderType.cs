/*
 * Wraps the kind of login provider as a lowercased string with implicit string conversions and
 * value-based equality. It registers StringTypeConverter for component-model conversion.
 */
using Newtonsoft.Json;
using MibeRex.Converters;
using System.ComponentModel;

namespace MibeRex.Entities
{
    [TypeConverter(typeof(StringTypeConverter))]
    public class LoginProviderType
    {
        private readonly string _value;

        /// <summary>
        /// Two named values are defined, but the constructor accepts and stores any string.
        /// </summary>
        public const string Mellania = "mellania";
        public const string External = "external";

        [JsonConstructor]
        public LoginProviderType(string value)
        {
            _value = value?.ToLower();
        }

        public static implicit operator string(LoginProviderType type) => type?._value;

        public static implicit operator LoginProviderType(string type) => new LoginProviderType(type);

        public static bool operator ==(LoginProviderType obj1, LoginProviderType obj2) => obj1?._value == obj2?._value;
        public static bool operator !=(LoginProviderType obj1, LoginProviderType obj2) => obj1?._value != obj2?._value;

        /// <summary>
        /// The string operand is used as given, so "External" does not equal a type built from
        /// "external".
        /// </summary>
        public static bool operator ==(LoginProviderType obj1, string obj2) => obj1?._value == obj2;
        public static bool operator !=(LoginProviderType obj1, string obj2) => obj1?._value != obj2;

        public override string ToString() => _value;

        public override bool Equals(object obj)
        {
            if (!(obj is LoginProviderType loginProviderType)) return false;

            return _value == loginProviderType?._value;
        }

        public override int GetHashCode()
        {
            // A null value hashes to 0, matching Equals, which treats two null values as equal.
            return _value?.GetHashCode() ?? 0;
        }
    }
}
