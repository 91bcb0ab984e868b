using Newtonsoft.Json;

namespace MibeRex.Entities
{
    /// <summary>
    /// Model of a billing method's required fields to accept payment in the Mellania API. An example of two fields included
    /// in a billing method field data object would be to accept a pin and credit card number in a gift card transaction.
    /// </summary>
    public class BillingFieldData
    {
        /// <summary>
        /// The name of the billing field.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The value of the billing method data field.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
