namespace MibeRex.Entities
{
    /// <summary>
    /// Wrapper object containing the product Id and error message of a product that could not be imported to a basket.
    /// </summary>
    public class BasketProductBatchError
    {
        /// <summary>
        /// The unique ID of the product in the menu
        /// </summary>
        /// <remarks>Can be used with a same restaurant menu to pull correct product - assumes menu data will not change.
        /// The unique ID of the product in the menu.</remarks>
        public long ProductId { get; set; }

        /// <summary>
        /// The error message returned by the product import failure
        /// </summary>
        /// <remarks>Usually due to required choices not being included or options not matching data available on the basket's restaurant menu.</remarks>
        public string Message { get; set; }
    }
}
