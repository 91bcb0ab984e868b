namespace MibeRex.Entities
{
    /// <summary>
    /// A wrapper object to specify a limited set of information used when a customer is adding
    /// additional suggested items to an already existing order.
    /// </summary>
    public class BasketUpsellItem
    {
        /// <summary>
        /// The unique ID of the groups item that is being added
        /// </summary>
        public long Id { get; private set; }

        /// <summary>
        /// Amount of a specific item that the customer would like to purchase
        /// </summary>
        public int Quantity { get; private set; }

        /// <summary>
        /// Initializes an instance of BasketUpsellItem.
        /// </summary>
        /// <param name="id">Unique id of the product within the upsell groups item collection list</param>
        /// <param name="quantity">Quantity of the upsell product</param>
        public BasketUpsellItem(long id, int quantity)
        {
            // The values are fixed once set, because the setters are private.
            Id = id;
            Quantity = quantity;
        }
    }
}
