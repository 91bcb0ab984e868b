using System.Collections.Generic;

namespace MibeRex.Entities
{
    /// <summary>
    /// The result of a basket transfer.
    /// </summary>
    public class BasketTransferResult
    {
        /// <summary>
        /// The resulting basket after the items were copied from the specified basket.
        /// </summary>
        public Basket Basket { get; set; }

        /// <summary>
        /// The items that couldn't be copied to the new basket. The reason may include
        /// incompatible restaurant or different menu or some external reason related to restaurant.
        /// </summary>
        public IList<string> ItemsNotTransferred { get; set; }
    }
}
