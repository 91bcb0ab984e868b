/*
 * An id and value pair written with the JSON names id and value.
 */
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class ManualFireCustomField
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
