/*
 * Parses a string into a boxed decimal for binding and returns decimal.TryParse's success flag. On
 * failure the result is a boxed zero.
 */
using MvvmCross.Core;
using MvvmCross.Core.MvxStringToTypeParser;

namespace AppCore.Converters
{
    public class DecimalParser : ValueParser
    {
        protected override bool TryParse(string input, out object result)
        {
            bool success = decimal.TryParse(input, out decimal number);
            result = number;
            return success;
        }
    }
}
