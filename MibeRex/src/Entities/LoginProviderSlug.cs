/*
 * Wraps a login provider identifier as a lowercased string and converts implicitly to and from
 * string. Equality, hashing and ToString are based on that string, and StringTypeConverter is
 * registered for component-model conversion.
 */
using Newtonsoft.Json;
using MibeRex.Converters;
using System;
using System.ComponentModel;

namespace MibeRex.Entities
{
    [TypeConverter(typeof(StringTypeConverter))]
    public class LoginProviderSlug
    {
        private readonly string _value;

        /// <summary>
        /// These constants only name known values; the constructor stores any string it is given.
        /// </summary>
        public const string Apple = "apple";
        public const string Facebook = "facebook";
        public const string Google = "google";
        public const string Mellania = "mellania";

        public const string LevelUp = "levelup";
        public const string Punchh = "punchh";

        public const string Paytronix = "paytronix";
        /// <summary>
        /// Hyphenated values must keep the hyphen to match, since only case is normalised.
        /// </summary>
        public const string AmericanEagle = "american-eagle";
        public const string FishbowlPritetia = "fishbowl-pritetia";
        
        public const string Spendgo = "spendgo";
        public const string FishbowlBrirefen = "fishbowl-brirefen";

        [JsonConstructor]
        public LoginProviderSlug(string value)
        {
            // Mixed-case input is stored lowercased, so it then equals the matching constant under
            // both == overloads.
            _value = value?.ToLower();
        }

        public static implicit operator string(LoginProviderSlug type) => type?._value;

        public static implicit operator LoginProviderSlug(string type) => new LoginProviderSlug(type);

        public static bool operator ==(LoginProviderSlug obj1, LoginProviderSlug obj2) => obj1?._value == obj2?._value;
        public static bool operator !=(LoginProviderSlug obj1, LoginProviderSlug obj2) => obj1?._value != obj2?._value;

        public static bool operator ==(LoginProviderSlug obj1, string obj2) => obj1?._value == obj2;
        public static bool operator !=(LoginProviderSlug obj1, string obj2) => obj1?._value != obj2;

        public override string ToString() => _value;

        /// <summary>
        /// A string argument is not a LoginProviderSlug, so Equals returns false even where == with
        /// that string would be true.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is LoginProviderSlug loginProviderSlug)) return false;

            return _value == loginProviderSlug?._value;
        }

        public override int GetHashCode()
        {
            return _value?.GetHashCode() ?? 0;
        }
    }
}
