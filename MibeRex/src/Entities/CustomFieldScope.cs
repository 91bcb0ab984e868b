/*
 * Wraps the scope of a custom field as a lowercased string with implicit conversions to and from
 * string. It compares, hashes and prints by that string.
 */
using Newtonsoft.Json;
using System;

namespace MibeRex.Entities
{
    public class CustomFieldScope
    {
        private readonly string _value;

        public const string AllOrders = "allorders";
        public const string DeliveryOrdersOnly = "deliveryordersonly";
        public const string CashOrdersOnly = "cashordersonly";
        public const string CurbsidePickupOrdersOnly = "curbsidepickupordersonly";
        public const string DriveThruOnly = "drivethruonly";
        public const string DineInOrdersOnly = "dineinordersonly";

        /// <summary>
        /// Lists the six scopes in alphabetical order of their values, not in declaration order,
        /// and builds a new array on each read.
        /// </summary>
        public static CustomFieldScope[] AllCustomFieldScopes => new CustomFieldScope[] { AllOrders, CashOrdersOnly, CurbsidePickupOrdersOnly, DeliveryOrdersOnly, DineInOrdersOnly, DriveThruOnly };

        [JsonConstructor]
        public CustomFieldScope(string value)
        {
            // Any string is accepted, not just the constants. Lowercasing turns "AllOrders" into
            // "allorders", which matches AllOrders.
            _value = value?.ToLower();
        }

        public static implicit operator string(CustomFieldScope customFieldScope) => customFieldScope?._value;

        public static implicit operator CustomFieldScope(string customFieldScope) => new CustomFieldScope(customFieldScope);

        public static bool operator ==(CustomFieldScope obj1, CustomFieldScope obj2) => obj1?._value == obj2?._value;
        public static bool operator !=(CustomFieldScope obj1, CustomFieldScope obj2) => obj1?._value != obj2?._value;

        /// <summary>
        /// Compares against the raw string without lowercasing it, so the string side must already
        /// be lowercase to match.
        /// </summary>
        public static bool operator ==(CustomFieldScope obj1, string obj2) => obj1?._value == obj2;
        public static bool operator !=(CustomFieldScope obj1, string obj2) => obj1?._value != obj2;

        public override string ToString() => _value;

        public override bool Equals(object obj)
        {
            // A plain string argument is not a CustomFieldScope, so this returns false, unlike the
            // string overload of ==.
            if (!(obj is CustomFieldScope objCustomFieldScope)) return false;

            return _value == objCustomFieldScope?._value;
        }

        public override int GetHashCode()
        {
            return _value?.GetHashCode() ?? 0;
        }
    }
}
