/*
 * Wraps a validation category string; unlike the other wrappers its constructor keeps the input as
 * given, so all operators, Equals and GetHashCode compare case-sensitively.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class ValidationCategory
    {
        private readonly string _value;

        /// <summary>
        /// Constants are capitalized and compared exactly: "error" does not equal Error.
        /// </summary>
        public const string Error = "Error";
        public const string Warning = "Warning";

        [JsonConstructor]
        public ValidationCategory(string value)
        {
            // No lowercasing here: "Warning" and "WARNING" produce unequal instances.
            _value = value;
        }

        public static implicit operator string(ValidationCategory validationCategory)
        {
            return validationCategory?._value;
        }

        public static implicit operator ValidationCategory(string validationCategory)
        {
            return new ValidationCategory(validationCategory);
        }

        public static bool operator ==(ValidationCategory obj1, ValidationCategory obj2)
        {
            return obj1?._value == obj2?._value;
        }

        public static bool operator !=(ValidationCategory obj1, ValidationCategory obj2)
        {
            return obj1?._value != obj2?._value;
        }

        public static bool operator ==(ValidationCategory obj1, string obj2)
        {
            // Compares against the string as written, so category == "Error" is true only for that
            // exact casing.
            return obj1?._value == obj2;
        }

        public static bool operator !=(ValidationCategory obj1, string obj2)
        {
            return obj1?._value != obj2;
        }

        public override string ToString()
        {
            return _value;
        }

        public override bool Equals(object obj)
        {
            var item = obj as ValidationCategory;

            // Only another ValidationCategory matches; a plain string argument gives false.
            return !(item is null) && _value == item._value;
        }

        public override int GetHashCode()
        {
            return _value?.GetHashCode() ?? 0;
        }
    }
}
