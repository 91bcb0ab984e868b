/*
 * Wraps a delivery state as a lowercased string with implicit string conversions. Equality,
 * hashing and ToString are based on that value.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class DeliveryState
    {
        private readonly string _value;

        public const string Pending = "pending";
        public const string PickupInProgress = "pickupinprogress";
        public const string DeliveryInProgress = "deliveryinprogress";
        public const string Delivered = "delivered";
        public const string Canceled = "canceled";

        /// <summary>
        /// Groups the two end states, Canceled and Delivered. The array is created once and shared.
        /// </summary>
        public static readonly DeliveryState[] UndeliverableStates = { Canceled, Delivered };


        [JsonConstructor]
        public DeliveryState(string value)
        {
            // Lowercasing means "Delivered" from any source compares equal to the Delivered
            // constant. Null input keeps a null value.
            _value = value?.ToLower();
        }

        public static implicit operator string(DeliveryState type) => type?._value;

        public static implicit operator DeliveryState(string type) => new DeliveryState(type);

        /// <summary>
        /// Two null references are equal, and so are a null reference and an instance whose value
        /// is null.
        /// </summary>
        public static bool operator ==(DeliveryState obj1, DeliveryState obj2) => obj1?._value == obj2?._value;
        public static bool operator !=(DeliveryState obj1, DeliveryState obj2) => obj1?._value != obj2?._value;

        public static bool operator ==(DeliveryState obj1, string obj2) => obj1?._value == obj2;
        public static bool operator !=(DeliveryState obj1, string obj2) => obj1?._value != obj2;

        public override string ToString() => _value;

        public override bool Equals(object obj)
        {
            if (!(obj is DeliveryState deliveryState)) return false;

            return _value == deliveryState?._value;
        }

        public override int GetHashCode()
        {
            return _value?.GetHashCode() ?? 0;
        }
    }
}
