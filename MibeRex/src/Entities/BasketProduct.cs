using System;
using System.Collections.Generic;

namespace MibeRex.Entities
{
    /// <summary>
    /// Model representing a product of choices within an order.
    /// </summary>
    public class BasketProduct
    {
        /// <summary>
        /// Id of the order product
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// The unique ID of the product in the menu
        /// </summary>
        /// <remarks>Can be used with a same restaurant menu to pull correct product - assumes menu data will not change.
        /// The unique ID of the product in the menu.</remarks>
        public Int64 ProductId { get; set; }

        /// <summary>
        /// The main product label name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The main product quantity
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// The base cost of the product itself, not including chosen options
        /// </summary>
        public Decimal BaseCost { get; set; }

        /// <summary>
        /// Total price of the product and all additional options
        /// </summary>
        public decimal TotalCost { get; set; }

        /// <summary>
        /// Customer added instructions for the restaurant
        /// </summary>
        public string SpecialInstructions { get; set; }

        /// <summary>
        /// Additional choices for the main product
        /// </summary>
        /// <remarks>Will include any choices made from every available ChoiceGroup per the restaurant menu</remarks>
        public IList<BasketChoice> Choices { get; set; }

        /// <summary>
        /// Map recipient - mail address - if the gift card is to be mailed to address
        /// </summary>
        public string Recipient { get; set; }
    }
}
