/*
 * Name and count of one option chosen for an order-status product.
 */
namespace MibeRex.Entities
{
    public class OrderStatusProductChoice
    {
        public string Name { get; set; }

        public int Quantity { get; set; }
    }
}
