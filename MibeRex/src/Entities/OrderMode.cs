/*
 * Wraps an order-mode string that the only constructor lowercases; the operators, Equals and
 * GetHashCode all compare that stored string, and implicit conversions let it pass as a string
 * either way.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class OrderMode
    {
        private readonly string _value;

        public const string OrderAhead = "orderahead";
        public const string ScanAndPay = "scanandpay";

        [JsonConstructor]
        public OrderMode(string value)
        {
            // A null input stays null, so new OrderMode(null) == null is true.
            _value = value?.ToLower();
        }

        public static implicit operator string(OrderMode type)
        {
            return type?._value;
        }

        public static implicit operator OrderMode(string type)
        {
            return new OrderMode(type);
        }

        public static bool operator ==(OrderMode obj1, OrderMode obj2)
        {
            return obj1?._value == obj2?._value;
        }

        public static bool operator !=(OrderMode obj1, OrderMode obj2)
        {
            return obj1?._value != obj2?._value;
        }

        public static bool operator ==(OrderMode obj1, string obj2)
        {
            // The string operand is not lowercased: an instance wrapping "ScanAndPay" matches
            // "scanandpay" but not "ScanAndPay".
            return obj1?._value == obj2;
        }

        public static bool operator !=(OrderMode obj1, string obj2)
        {
            return obj1?._value != obj2;
        }

        public override string ToString()
        {
            return _value;
        }

        public override bool Equals(object obj)
        {
            // Only an OrderMode can match here, so Equals("orderahead") is false even where ==
            // "orderahead" is true.
            var item = obj as OrderMode;

            return !(item is null) && _value == item._value;
        }

        public override int GetHashCode()
        {
            return _value?.GetHashCode() ?? 0;
        }
    }
}
