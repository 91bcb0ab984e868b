/*
 * Wraps a billing scheme type string the same way as ArrivalStatus. The value is lowercased on
 * construction, including by Json.NET, and converts implicitly to and from string.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class BillingSchemeType
    {
        private readonly string _value;

        public const string PayInStore = "payinstore";
        public const string CreditCard = "creditcard";
        public const string GiftCard = "giftcard";
        public const string External = "external";

        [JsonConstructor]
        public BillingSchemeType(string value)
        {
            // "GiftCard" is stored as "giftcard", which matches the constant.
            _value = value?.ToLower();
        }

        public static implicit operator string(BillingSchemeType type) => type._value;

        public static implicit operator BillingSchemeType(string type) => new BillingSchemeType(type);

        /// <summary>
        /// A null reference and an instance holding null compare equal, because both sides reduce
        /// to a null value.
        /// </summary>
        public static bool operator ==(BillingSchemeType obj1, BillingSchemeType obj2) => obj1?._value == obj2?._value;

        public static bool operator !=(BillingSchemeType obj1, BillingSchemeType obj2) => obj1?._value != obj2?._value;

        /// <summary>
        /// The string is compared as given, so compare against the lowercase constants.
        /// </summary>
        public static bool operator ==(BillingSchemeType obj1, string obj2) => obj1?._value == obj2;

        public static bool operator !=(BillingSchemeType obj1, string obj2) => obj1?._value != obj2;

        public override string ToString() => _value;

        public override bool Equals(object obj)
        {
            BillingSchemeType type = obj as BillingSchemeType;

            // The object cast keeps this a reference check rather than a call to the overloaded
            // operators.
            return (object) type != null && _value == type?._value;
        }

        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
    }
}
