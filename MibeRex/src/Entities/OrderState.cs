/*
 * Holds an order state as a lowercased string; equality, hashing and the implicit string
 * conversions all work on that stored value, so states read with any casing compare equal to these
 * constants.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class OrderState
    {
        private readonly string _value;

        /// <summary>
        /// Comparison is exact after lowercasing: "In Progress" wraps to "in progress" and matches,
        /// while "InProgress" becomes "inprogress" and does not.
        /// </summary>
        public const string InProgress = "in progress";
        public const string Completed = "completed";
        public const string Canceled = "canceled";
        public const string Transmitting = "transmitting";
        public const string PendingManualFire = "pending manual fire";

        [JsonConstructor]
        public OrderState(string value)
        {
            _value = value?.ToLower();
        }

        public static implicit operator string(OrderState orderState)
        {
            return orderState?._value;
        }

        public static implicit operator OrderState(string orderState)
        {
            return new OrderState(orderState);
        }

        public static bool operator ==(OrderState obj1, OrderState obj2)
        {
            return obj1?._value == obj2?._value;
        }

        public static bool operator !=(OrderState obj1, OrderState obj2)
        {
            return obj1?._value != obj2?._value;
        }

        public static bool operator ==(OrderState obj1, string obj2)
        {
            // The right-hand string is compared as given, so state == "Completed" is false.
            return obj1?._value == obj2;
        }

        public static bool operator !=(OrderState obj1, string obj2)
        {
            return obj1?._value != obj2;
        }

        public override string ToString()
        {
            return _value;
        }

        public override bool Equals(object obj)
        {
            var item = obj as OrderState;

            // A string argument is not an OrderState, so Equals returns false for it.
            return !(item is null) && _value == item?._value;
        }

        public override int GetHashCode()
        {
            return _value?.GetHashCode() ?? 0;
        }
    }
}
