/*
 * Wraps a calendar kind as a lowercased string, so it works as a typed value yet converts to and
 * from plain strings implicitly. Equality, hashing and ToString all work on that lowercased
 * string.
 */
using System;
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class CalendarType
    {
        private readonly string _value;

        public const string Business = "business";

        public const string Delivery = "delivery";

        public const string Dispatch = "dispatch";

        public const string CurbsidePickup = "curbsidepickup";

        public const string DriveThru = "drivethru";
        public const string DineIn = "dinein";



        /// <summary>
        /// Builds a fresh array on every read through the implicit string conversion, so each
        /// caller gets its own copy.
        /// </summary>
        public static CalendarType[] AvailableCalendarTypes => new CalendarType[] { Business, Delivery, Dispatch, CurbsidePickup, DriveThru, DineIn };

        [JsonConstructor]
        public CalendarType(string value)
        {
            // Lowercasing makes "DineIn" and "dinein" equal. It uses the current culture's rules,
            // and null stays null.
            _value = value?.ToLower();
        }

        public static implicit operator string(CalendarType calendarType) => calendarType?._value;

        public static implicit operator CalendarType(string calendarType) => new CalendarType(calendarType);

        public static bool operator ==(CalendarType obj1, CalendarType obj2) => obj1?._value == obj2?._value;
        public static bool operator !=(CalendarType obj1, CalendarType obj2) => obj1?._value != obj2?._value;

        /// <summary>
        /// The string side is not lowercased, so a value holding "dinein" equals "dinein" but not
        /// "DineIn".
        /// </summary>
        public static bool operator ==(CalendarType obj1, string obj2) => obj1?._value == obj2;
        public static bool operator !=(CalendarType obj1, string obj2) => obj1?._value != obj2;

        public override string ToString() => _value;

        public override bool Equals(object obj)
        {
            if (!(obj is CalendarType objCalendarType)) return false;

            return _value == objCalendarType?._value;
        }

        public override int GetHashCode()
        {
            return _value?.GetHashCode() ?? 0;
        }
    }
}
