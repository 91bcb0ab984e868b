/*
 * Checks the string validation extensions with one case per InlineData row, each pairing an input
 * with the result the extension should return.
 */
using AppCore.Extensions;
using Xunit;

namespace Tests.AppCore
{
    /// <summary>The checks the card, address and account forms run before they call the API.</summary>
    public class StringExtensionsTests
    {
        [Theory]
        [InlineData("4111 1111 1111 1111", true)]   // Luhn sum over the digits only
        [InlineData("4111-1111-1111-1112", false)]  // checksum off by one
        [InlineData("4111111111", false)]           // too short
        [InlineData("", false)]
        public void CreditCardNumberIsCheckedByLengthAndLuhnSum(string number, bool valid)
            => Assert.Equal(valid, number.IsValidCreditCardNumber());

        /// <summary>
        /// Surrounding spaces are accepted, and postcodes pass in either letter case with or
        /// without the middle space. ZIP+4 and a hyphenated postcode fail.
        /// </summary>
        [Theory]
        [InlineData(" 12345 ", true)]
        [InlineData("K1A 0B1", true)]
        [InlineData("k1a0b1", true)]
        [InlineData("1234", false)]
        [InlineData("12345-6789", false)]
        [InlineData("K1A-0B1", false)]
        public void ZipCodeIsFiveDigitsOrAPostcode(string zip, bool valid)
            => Assert.Equal(valid, zip.IsValidZipCode());

        /// <summary>
        /// A leading or trailing space is tolerated, but a space inside the user part fails. A
        /// domain with no dot, or with an empty label on either side of the dot, also fails.
        /// </summary>
        [Theory]
        [InlineData(" someone@example.com ", true)]
        [InlineData("@example.com", false)]
        [InlineData("someone@.com", false)]
        [InlineData("someone@example.", false)]
        [InlineData("some one@example.com", false)]
        [InlineData("someone@example", false)]
        public void EmailAddressNeedsAUserADomainAndNoSeparators(string email, bool valid)
            => Assert.Equal(valid, email.IsValidEmailAddress());

        /// <summary>
        /// Only the digits count, so brackets, spaces and dashes are ignored. "555-1234" has seven
        /// digits.
        /// </summary>
        [Theory]
        [InlineData("(555) 123-4567", true)]
        [InlineData("1 555 123 4567", true)]
        [InlineData("555-1234", false)]
        public void PhoneNumberHasTenOrElevenDigits(string phone, bool valid)
            => Assert.Equal(valid, phone.IsValidPhoneNumber());

        [Fact]
        public void PasswordNeedsSevenCharactersAfterTrimming()
        {
            Assert.True("secret7".IsValidPassword());
            // Trimming leaves five characters, which is under the minimum. "secret7" is exactly
            // seven, the shortest length that passes.
            Assert.False(" secre ".IsValidPassword());
        }
    }
}
