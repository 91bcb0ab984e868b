using System;
using System.Collections.Generic;

namespace MibeRex.Entities
{
    /// <summary>
    /// Result of validating a basket. Tax and SubTotal are decimals from the API.
    /// </summary>
    public class BasketValidation
    {
        /// <summary>
        /// A unique generated identifier for a given basket.
        /// </summary>
        public string BasketId { get; set; }

        /// <summary>
        /// Captures the tax amount for the basket by calculating all product costs combined tax.
        /// </summary>
        public Decimal Tax { get; set; }

        /// <summary>
        /// The base cost of all the combined products in the basket
        /// </summary>
        public Decimal SubTotal { get; set;  }

        /// <summary>
        /// The set of upsell groups that the restaurant currently has active
        /// </summary>
        public IList<UpsellGroup> UpsellGroups { get; set; }
    }
}
