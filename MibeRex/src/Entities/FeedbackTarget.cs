/*
 * Wraps the subject of feedback as a lowercased string that converts implicitly to and from string
 * and compares by value.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class FeedbackTarget
    {
        private readonly string _value;
        public const string Food = "food";
        public const string Service = "service";
        public const string App = "app";
        public const string Other = "other";

        [JsonConstructor]
        public FeedbackTarget(string value)
        {
            // Stores the lowercased input, so "App" and "app" give equal targets; null stays null.
            _value = value?.ToLower();
        }

        public static implicit operator string(FeedbackTarget feedbackTarget) => feedbackTarget?._value;

        public static implicit operator FeedbackTarget(string feedbackTarget) => new FeedbackTarget(feedbackTarget);

        public static bool operator ==(FeedbackTarget obj1, FeedbackTarget obj2) => obj1?._value == obj2?._value;
        public static bool operator !=(FeedbackTarget obj1, FeedbackTarget obj2) => obj1?._value != obj2?._value;

        /// <summary>
        /// Only the wrapper side is lowercased, so the string must already be lowercase to compare
        /// equal.
        /// </summary>
        public static bool operator ==(FeedbackTarget obj1, string obj2) => obj1?._value == obj2;
        public static bool operator !=(FeedbackTarget obj1, string obj2) => obj1?._value != obj2;

        public override string ToString() => _value;

        public override bool Equals(object obj)
        {
            // Returns false for any argument that is not a FeedbackTarget, including strings that
            // would pass the == overload.
            if (!(obj is FeedbackTarget objFeedbackTarget)) return false;

            return _value == objFeedbackTarget?._value;
        }

        public override int GetHashCode()
        {
            return _value?.GetHashCode() ?? 0;
        }
    }
}
