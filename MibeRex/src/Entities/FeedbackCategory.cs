/*
 * Wraps a feedback category as a lowercased string with implicit conversions to and from string.
 * Equality, hashing and ToString all use that string.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class FeedbackCategory
    {
        private readonly string _value;
        public const string Compliment = "compliment";
        public const string Issue = "issue";
        public const string Question = "question";
        public const string Suggestion = "suggestion";

        [JsonConstructor]
        public FeedbackCategory(string value)
        {
            // Lowercasing lets input such as "Question" match the Question constant. Any other
            // string is kept as well.
            _value = value?.ToLower();
        }

        public static implicit operator string(FeedbackCategory feedbackCategory) => feedbackCategory?._value;

        public static implicit operator FeedbackCategory(string feedbackCategory) => new FeedbackCategory(feedbackCategory);

        public static bool operator ==(FeedbackCategory obj1, FeedbackCategory obj2) => obj1?._value == obj2?._value;
        public static bool operator !=(FeedbackCategory obj1, FeedbackCategory obj2) => obj1?._value != obj2?._value;

        /// <summary>
        /// The string operand is not lowercased, so "Issue" does not equal a category built from
        /// "issue".
        /// </summary>
        public static bool operator ==(FeedbackCategory obj1, string obj2) => obj1?._value == obj2;
        public static bool operator !=(FeedbackCategory obj1, string obj2) => obj1?._value != obj2;

        public override string ToString() => _value;

        public override bool Equals(object obj)
        {
            if (!(obj is FeedbackCategory objFeedbackCategory)) return false;

            return _value == objFeedbackCategory?._value;
        }

        public override int GetHashCode()
        {
            // Returns 0 for a null value, consistent with Equals, which treats two null values as
            // equal.
            return _value?.GetHashCode() ?? 0;
        }
    }
}
