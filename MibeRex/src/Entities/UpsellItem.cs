/*
 * Upsell offer whose Cost passes through PriceStringConverter instead of default decimal handling.
 */
using MibeRex.Converters;
using Newtonsoft.Json;

namespace MibeRex.Entities
{
    public class UpsellItem
    {
        public long Id { get; set; }

        public string Name { get; set; }

        [JsonConverter(typeof(PriceStringConverter))]
        public decimal Cost { get; set; }

        public string ShortDescription { get; set; }
        public int MinQuantity { get; set; }
        /// <summary>
        /// Nullable, unlike MinQuantity, so a missing maximum stays null.
        /// </summary>
        public int? MaxQuantity { get; set; }
    }
}
