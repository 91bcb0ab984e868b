/*
 * Converts LoginProviderSlug values to and from JSON for Json.NET. On reading, a null token value
 * gives null, an integer code maps to a slug, and any other text is wrapped as a slug. On writing,
 * the slug's string form is emitted, or null when the slug is null.
 */
using System;
using Newtonsoft.Json;
using MibeRex.Entities;
         
namespace AppCore
{
    public class LoginProviderSlugJsonConverter : JsonConverter<LoginProviderSlug>
    {
        public override LoginProviderSlug ReadJson(JsonReader reader, Type objectType, LoginProviderSlug existingValue, Boolean hasExistingValue, JsonSerializer serializer)
        {
            var value = reader?.Value?.ToString();

            if (value == null)
                return null;
            else
            {
                // Any value that parses as an Int32 goes through the numeric mapping, including a
                // string token such as "3".
                if (Int32.TryParse(value, out int intValue))
                    return Convert(intValue);

                return new LoginProviderSlug(value);
            }
        }

        public override void WriteJson(JsonWriter writer, LoginProviderSlug value, JsonSerializer serializer) => writer.WriteValue(value?.ToString());

        /// <summary>
        /// Codes 0 through 10 map to fixed slug strings. Any other number becomes a slug of its
        /// digits, so 42 becomes "42" and -1 becomes "-1".
        /// </summary>
        private LoginProviderSlug Convert(int authenticationProvider)
        {
            switch (authenticationProvider)
            {
                case 0: return (LoginProviderSlug)"olo";
                case 1: return (LoginProviderSlug)"apple";
                case 2: return (LoginProviderSlug)"facebook";
                case 3: return (LoginProviderSlug)"google";
                case 4: return (LoginProviderSlug)"levelup";
                case 5: return (LoginProviderSlug)"punchh";
                case 6: return (LoginProviderSlug)"paytronix";
                case 7: return (LoginProviderSlug)"american-eagle";
                case 8: return (LoginProviderSlug)"fishbowl-pritetia";
                case 9: return (LoginProviderSlug)"spendgo";
                case 10: return (LoginProviderSlug)"fishbowl-brirefen";
                default: return new LoginProviderSlug(authenticationProvider.ToString());
            }
        }
    }
}
