/*
 * Titled group of upsell offers, held as a list of UpsellItem.
 */
using System.Collections.Generic;

namespace MibeRex.Entities
{
    public class UpsellGroup
    {
        public string Title { get; set; }

        public IList<UpsellItem> Items { get; set; }
    }
}
