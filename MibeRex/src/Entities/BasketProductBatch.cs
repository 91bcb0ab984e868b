using System.Collections.Generic;

namespace MibeRex.Entities
{
    /// <summary>
    /// Wrapper object returning a result of a batch product import request, containing the basket and any errors.
    /// </summary>
    /// <remarks>
    /// The API will do its best to import all listed products, and any errors encountered will be returned in the Errors collection. Products with
    /// errors will not be added to the basket. If all products failed to import, the Basket will contain the same data as the input basket, with no changes.
    /// </remarks>
    public class BasketProductBatch
    {
        /// <summary>
        /// Basket object after the bulk products are imported.
        /// </summary>
        /// <remarks>Any products that had errors while adding will not be added to the basket</remarks>
        public Basket Basket { get; set; }

        /// <summary>
        /// Any errors that occurred during the product add process.
        /// </summary>
        /// <remarks>Any products that are included in the error collection were not added to the basket.</remarks>
        public IList<BasketProductBatchError> Errors { get; set; }
    }
}
