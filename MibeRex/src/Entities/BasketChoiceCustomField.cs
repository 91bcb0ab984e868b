using Newtonsoft.Json;

namespace MibeRex.Entities
{
    /// <summary>
    /// Extra data that a customer may specify for a specific option within a
    /// product. The name and type depends entirely on the restaurant
    /// definition. Example: Customer type, Pickup person's name, etc.
    /// </summary>
    public class BasketChoiceCustomField
    {
        /// <summary>The id of the custom field</summary>
        [JsonProperty("fieldid")]
        public long FieldId { get; set; }

        /// <summary>The value of the custom field</summary>
        [JsonProperty("value")]
        public string Value { get;set; }
    }
}
