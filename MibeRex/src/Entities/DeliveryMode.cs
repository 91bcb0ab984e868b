/*
 * Wraps a fulfilment mode as a lowercased string that converts implicitly to and from string. It
 * maps the legacy curbside name onto the current one and can be sorted through IComparable.
 */
using Newtonsoft.Json;
using MibeRex.Converters;
using System;
using System.ComponentModel;

namespace MibeRex.Entities
{
    /// <summary>
    /// Registers StringTypeConverter as the component-model converter for this type.
    /// </summary>
    [TypeConverter(typeof(StringTypeConverter))]
    public class DeliveryMode : IComparable
    {
        private readonly string _value;

        public const string Pickup = "pickup";
        public const string Delivery = "delivery";
        public const string Curbside = "curbside";
        public const string Dispatch = "dispatch";
        public const string DriveThru = "drivethru";
        public const string DineIn = "dinein";
        public const string MultiDelivery = "multidelivery";

        // Backward Compatibility
        private const string CurbsidePickup = "curbsidepickup";


        [JsonConstructor]
        public DeliveryMode(string value)
        {
            _value = value?.ToLower();

            // Runs after lowercasing, so "CurbsidePickup" and "CURBSIDEPICKUP" are both stored as
            // "curbside". Other values are kept as given.
            switch (_value)
            {
                // Backward Compatibility
                case CurbsidePickup:
                    _value = Curbside;
                    break;
            }
        }

        public static implicit operator string(DeliveryMode type) => type?._value;

        public static implicit operator DeliveryMode(string type) => new DeliveryMode(type);

        /// <summary>
        /// This is a string, not a DeliveryMode, and it equals the empty string.
        /// </summary>
        public static readonly string Empty = string.Empty;

        /// <summary>
        /// Built once when the type is initialised and shared by every reader. It leaves out the
        /// legacy curbside name.
        /// </summary>
        public static readonly DeliveryMode[] ValidDeliveryModes = new DeliveryMode[] { Pickup, Delivery, Curbside, Dispatch, DriveThru, DineIn, MultiDelivery };

        public static bool operator ==(DeliveryMode obj1, DeliveryMode obj2) => obj1?._value == obj2?._value;
        public static bool operator !=(DeliveryMode obj1, DeliveryMode obj2) => obj1?._value != obj2?._value;

        public static bool operator ==(DeliveryMode obj1, string obj2) => obj1?._value == obj2;
        public static bool operator !=(DeliveryMode obj1, string obj2) => obj1?._value != obj2;

        public override string ToString() => _value;

        public override bool Equals(object obj)
        {
            if (!(obj is DeliveryMode objDeliveryMode)) return false;

            return _value == objDeliveryMode?._value;
        }

        public override int GetHashCode()
        {
            return _value?.GetHashCode() ?? 0;
        }

        public int CompareTo(object obj)
        {
            // Returning 1 sorts any non-DeliveryMode argument, or one whose value is null or
            // empty, before this instance.
            if (!(obj is DeliveryMode objType) || string.IsNullOrEmpty(objType)) return 1;

            // Otherwise it uses culture-sensitive string ordering: "pickup" against "delivery"
            // gives a positive result. This instance's value must be non-null here.
            return _value.CompareTo(objType._value);
        }
    }
}
