using System.Collections.Generic;

namespace MibeRex.Entities
{
    /// <summary>
    /// The parent of the product class which represents all possible options within a product
    /// that are either included or added as extra cost.
    /// </summary>
    public class BasketChoice
    {
        /// <summary>
        /// The unique database id of the element in the choice group.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// The belonging option id within which this choice exists.
        /// </summary>
        public long OptionId { get; set; }

        /// <summary>
        /// The key value that represents the 'Default' option for a given menu product.
        /// </summary>
        /// <remarks>Can be used as a form of identification among the Choices of a single ChoiceGroup.</remarks>
        public string Name { get; set; }

        /// <summary>
        /// The Metric (Count/Quantity/Size) of the Choice
        /// </summary>
        public int Metric { get; set; }

        /// <summary>
        /// Hierarchy level (>= 0) of a given Choice within the Options hierarchy
        /// </summary>
        public decimal Indent { get; set; }

        /// <summary>
        /// Cost of the Choice Group. (Will be price of group.)
        /// </summary>
        public decimal Cost { get; set; }

        /// <summary>
        /// quantity of the choice within product
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// Custom fields of the choice
        /// </summary>
        public IList<BasketChoiceCustomField> CustomFields { get; set; }
    }
}
