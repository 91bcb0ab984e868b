/*
 * Wraps an external login provider identifier as a lowercased string and converts implicitly to
 * and from string. It compares, hashes and prints by that string.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class ExternalLoginProvider
    {
        private readonly string _value;

        /// <summary>
        /// The constants are plain strings. The constructor accepts any value, so none of them acts
        /// as a check.
        /// </summary>
        public const string Apple = "apple";
        public const string Facebook = "facebook";
        public const string Google = "google";

        public const string LevelUp = "levelup";
        public const string Punchh = "punchh";

        public const string Paytronix = "paytronix";
        /// <summary>
        /// Hyphenated identifiers keep their hyphen; only case is normalised.
        /// </summary>
        public const string AmericanEagle = "american-eagle";
        public const string FishbowlPritetia = "fishbowl-pritetia";
        public const string HootsClub = "hootsclub";

        public const string Spendgo = "spendgo";
        public const string FishbowlBrirefen = "fishbowl-brirefen";

        [JsonConstructor]
        public ExternalLoginProvider(string value)
        {
            _value = value?.ToLower();
        }

        public static implicit operator string(ExternalLoginProvider type) => type?._value;

        public static implicit operator ExternalLoginProvider(string type) => new ExternalLoginProvider(type);

        public static bool operator ==(ExternalLoginProvider obj1, ExternalLoginProvider obj2) => obj1?._value == obj2?._value;
        public static bool operator !=(ExternalLoginProvider obj1, ExternalLoginProvider obj2) => obj1?._value != obj2?._value;

        /// <summary>
        /// The string operand is compared as given, so it must be lowercase to match.
        /// </summary>
        public static bool operator ==(ExternalLoginProvider obj1, string obj2) => obj1?._value == obj2;
        public static bool operator !=(ExternalLoginProvider obj1, string obj2) => obj1?._value != obj2;

        public override string ToString() => _value;

        public override bool Equals(object obj)
        {
            // After the pattern match the argument is non-null, so other._value is read directly.
            // A string argument returns false.
            if (!(obj is ExternalLoginProvider other)) return false;

            return _value == other._value;
        }

        public override int GetHashCode()
        {
            return _value?.GetHashCode() ?? 0;
        }
    }
}
