using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
    /// <summary>
    /// A group of choices for a menu item, with its selection and quantity limits.
    /// </summary>
    [DataContract]
    public class OptionGroup
    {
        [DataMember]
        public long Id { get; set; }
        
        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string ExplanationText { get; set; }
        
        [DataMember]
        public bool Mandatory { get; set; }

        [DataMember]
        public bool SupportsChoiceQuantities { get; set; }

        [DataMember]
        public IList<Option> Options { get; set; }

        /// <summary>
        /// Null Min or Max values mean the service sent no limit.
        /// </summary>
        [DataMember]
        public int? MinSelects { get; set; }

        [DataMember]
        public int? MaxSelects { get; set; }

        /// <summary>
        /// These limit the total quantity across all choices in the group.
        /// </summary>
        [DataMember]
        public int? MinAggregateQuantity { get; set; }

        [DataMember]
        public int? MaxAggregateQuantity { get; set; }

        /// <summary>
        /// These limit the quantity of each single choice when SupportsChoiceQuantities is set.
        /// </summary>
        [DataMember]
        public int? MinChoiceQuantity { get; set; }

        [DataMember]
        public int? MaxChoiceQuantity { get; set; }

        /// <summary>
        /// The step size for choice quantities; this is not nullable, so it defaults to 0 when
        /// absent.
        /// </summary>
        [DataMember]
        public int ChoiceQuantityIncrement { get; set; }

        [DataMember]
        public IList<MetadataItem> Metadata { get; set; }

        /// <summary>
        /// When true, the cost will not be rendered for options in this group. This value is not exclusive to calories, 
        /// but integration with calories does exist.
        /// </summary>
        [DataMember]
        public bool HideChoiceCost { get; set; }

        /// <summary>
        /// This property refers to a label that will be displayed in place of the cost of the options in this group. 
        /// This value is not exclusive to calories, but integration with calories does exist.
        /// </summary>
        [DataMember]
        public string CostOverrideLabel { get; set; }
    }
}
