/*
 * Validation and formatting for user-entered strings: email, password, phone, card and postal-code
 * checks, phone and postal-code formatting, bounded substrings, enum and entity conversion, and
 * SHA-256 hashing. Card validation strips non-numeric characters with TrimNumber, turns the rest
 * into digits with ParseDigits and sums them with GetLuhnScore.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PCLCrypto;

namespace AppCore.Extensions
{
    public static class StringExtensions
    {
        public static bool IsValidEmailAddress(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return false;

            input = input.Trim();

            // The last '@' is used and must not be the first character, so "@b.co" fails.
            var indexOfAt = input.LastIndexOf('@');
            if (indexOfAt < 1)
                return false;

            var indexOfDot = input.IndexOf('.', indexOfAt + 1);
            if (indexOfDot <= indexOfAt + 1 || indexOfDot > input.Length - 2)
                return false;

            if (input.IndexOfAny(new[] { ',', ' ', ';' }) >= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Length is counted after trimming, so seven characters surrounded by spaces pass.
        /// </summary>
        public static bool IsValidPassword(this string input)
            => !string.IsNullOrWhiteSpace(input) && input.Trim().Length >= 7;

        private static string TrimNumber(this string original) =>
            string.IsNullOrEmpty(original)
                ? string.Empty
                : original.ToCharArray().Where(char.IsNumber).Aggregate("", (current, t) => current + t);

        /// <summary>
        /// Only numeric characters are counted, so "(212) 555-0100" with 10 digits passes, as does
        /// any 11-digit string.
        /// </summary>
        public static bool IsValidPhoneNumber(this string input) =>
            !string.IsNullOrEmpty(input) && TrimNumber(input).Length.In(10, 11);

        public static string CleanPhoneNumber(this string number)
        {
            var re = new Regex(@"[^\d]");
            return re.Replace(number, "");
        }

        /// <summary>
        /// The 14-character minimum applies to the raw input, separators included, while the Luhn
        /// sum uses digits only.
        /// </summary>
        public static bool IsValidCreditCardNumber(this string input)
            => !string.IsNullOrEmpty(input) && input.Length >= 14 && GetLuhnScore(input) % 10 == 0;

        public static bool IsValidZipCode(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return false;
            // After trimming, accepts either five digits, or letter-digit-letter, an optional
            // space, then digit-letter-digit.
            var regex = new Regex(@"^((\d{5})|([a-zA-Z]\d[a-zA-Z]\s?\d[a-zA-Z]\d))$");
            return regex.Match(input.Trim()).Success;
        }

        public static string FormatZipCode(this string input)
            => (string.IsNullOrWhiteSpace(input)) ? input : input.Trim().ToUpper().Replace(" ", string.Empty);

        private static int GetLuhnScore(string cardNumber)
        {
            var digits = ParseDigits(cardNumber);
            var len = digits.Length;
            // Doubling starts on the first digit when the count is even, so it always hits every
            // second digit counting left from the rightmost, which itself is not doubled. For
            // 4111111111111111: 4 doubles to 8, the other seven doubled 1s give 14 and the eight
            // undoubled 1s give 8, for a total of 30.
            var oddPos = len % 2 == 0;
            var sum = 0;
            for (var i = 0; i < len; i++)
            {
                var value = digits[i];
                if (oddPos)
                {
                    value <<= 1;
                    // A doubled digit above 9 is reduced by 9, which equals adding its two digits:
                    // 7 doubles to 14, giving 5.
                    if (value > 9)
                        value -= 9;
                    }
                sum += value;
                oddPos = !oddPos;
            }
            return sum;
        }

        private static byte[] ParseDigits(string number)
        {
            // Null or empty input throws ArgumentNullException; IsValidCreditCardNumber checks for
            // this before calling.
            if (string.IsNullOrEmpty(number))
                throw new System.ArgumentNullException(nameof(number));

            var trimedNumber = TrimNumber(number);

            var result = new byte[trimedNumber.Length];
            for (var i = 0; i < trimedNumber.Length; i++)
                result[i] = byte.Parse(trimedNumber.Substring(i, 1));

            return result;
        }

        /// <summary>
        /// "1 (212) 555-0100" becomes digits "12125550100", trimmed to "2125550100", giving "(212)
        /// 555-0100". Five digits "21255" give "212-55".
        /// </summary>
        public static string FormatPhoneNumber(this string input)
        {
            // remove any/all characters that are not a number
            var phoneNumber = Regex.Replace(input, @"\D", "");

            // remove 1 from the beginning
            phoneNumber = phoneNumber.TrimStart('1');

            // check if there is anything left
            if (phoneNumber.Length <= 3)
                return phoneNumber;

            // string >3 chars, add dash after 3rd character
            if (phoneNumber.Length <= 7)
                return $"{phoneNumber.Substring(0, 3)}-{phoneNumber.Substring(3)}";

            // string >7 chars, add dash after 3rd character, add () around 3 chars
            return $"({phoneNumber.Substring(0, 3)}) {phoneNumber.Substring(3, 3)}-{phoneNumber.Substring(6)}";
        }

        public static string Right(this string s, int numChars)
        {
            if (string.IsNullOrEmpty(s) || !(numChars > 0))
                return string.Empty;
            // A zero or negative count gives an empty string, and a count past the length returns
            // the whole string.
            return numChars > s.Length ? s : s.Substring(s.Length - numChars, numChars);
        }

        public static string Left(this string value, int maxLength) {
            if (string.IsNullOrEmpty(value)) return string.Empty;            
            // The sign is dropped, so -3 behaves like 3.
            maxLength = Math.Abs(maxLength);
            return (value.Length <= maxLength ? value : value.Substring(0, maxLength));
        }

        /// <summary>
        /// Parses names case-insensitively and returns defaultValue on failure.
        /// </summary>
        public static T ToEnum<T>(this string value, T defaultValue) where T : struct, IComparable, IFormattable
            => Enum.TryParse(value, true, out T result) ? result : defaultValue;

        /// <summary>
        /// Calculates a SHA256 hash as a Base64 encoded string.
        /// </summary>
        /// <param name="input">Text to hash.</param>
        /// <returns>The hashed string.</returns>
        public static string CalculateSha256Hash(this string input)
        {
            IHashAlgorithmProvider provider = WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(HashAlgorithm.Sha256);
            byte[] data = System.Text.Encoding.UTF8.GetBytes(input);
            byte[] result = provider.HashData(data);
            // SHA-256 yields 32 bytes, so the Base64 result is always 44 characters.
            return Convert.ToBase64String(result);
        }

        public static string NullIfEmpty(this string input) => string.IsNullOrEmpty(input) ? null : input;

        /// <summary>
        /// T needs a public constructor taking one string, and input is passed to it.
        /// </summary>
        public static T ToEntityType<T>(this string input) => (T)Activator.CreateInstance(typeof(T), input);
    }
}
