/*
 * Product line inside an order status, with its selected options held in Choices as
 * OrderStatusProductChoice items.
 */
using System.Collections.Generic;

namespace MibeRex.Entities
{
    public class OrderStatusProduct
    {
        public string Name { get; set; }

        public int Quantity { get; set; }

        public decimal TotalCost { get; set; }

        public string SpecialInstructions { get; set; }

        public IList<OrderStatusProductChoice> Choices { get; set; }
    }
}
