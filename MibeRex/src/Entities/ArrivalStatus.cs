/*
 * Wraps an arrival status string as a comparable type. The constructor, which Json.NET also uses
 * when deserializing, lowercases the value. The implicit conversions let plain strings and the
 * constants stand in for instances, and equality, hashing and ToString all work on the stored
 * lowercase string.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class ArrivalStatus
    {
        private readonly string _value;

        public const string Pending = "pending";
        public const string OrderPlaced = "order placed";
        public const string Arrived = "arrived";
        public const string PickedUp = "picked up";

        [JsonConstructor]
        public ArrivalStatus(string value)
        {
            // A null input stays null, and "Picked Up" is stored as "picked up".
            _value = value?.ToLower();
        }

        public static implicit operator string(ArrivalStatus arrivalStatus) => arrivalStatus?._value;

        public static implicit operator ArrivalStatus(string arrivalStatus) => new ArrivalStatus(arrivalStatus);

        public static bool operator ==(ArrivalStatus obj1, ArrivalStatus obj2) => obj1?._value == obj2?._value;

        public static bool operator !=(ArrivalStatus obj1, ArrivalStatus obj2) => obj1?._value != obj2?._value;

        /// <summary>
        /// The string side is not lowercased, so "Arrived" does not match a status holding
        /// "arrived"; compare against the constants.
        /// </summary>
        public static bool operator ==(ArrivalStatus obj1, string obj2) => obj1?._value == obj2;

        public static bool operator !=(ArrivalStatus obj1, string obj2) => obj1?._value != obj2;

        public override string ToString() => _value;

        public override bool Equals(object obj)
        {
            ArrivalStatus status = obj as ArrivalStatus;

            // The object cast makes this a plain reference check instead of a call to an
            // overloaded != operator.
            return (object) status != null && _value == status?._value;
        }

        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
    }
}
