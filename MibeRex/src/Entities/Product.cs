/*
 * Data contract for a menu product that also implements ICalorieItem; the [DataMember] properties
 * carry the serialized data, while SodiumMenuItemLabel and AdjustsParentCalories are computed and
 * left out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
    [DataContract]
    public class Product : ICalorieItem
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public long ChainProductId { get; set; }
        
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public decimal Cost { get; set; }

        /// <summary>
        /// Null means no calorie figure, which is distinct from 0.
        /// </summary>
        [DataMember]
        public int? BaseCalories { get; set; }

        /// <summary>
        /// Internal, yet still a [DataMember], so it is serialized while hidden from callers
        /// outside the assembly.
        /// </summary>
        [DataMember]
        internal string ImageFileName { get; set; }

        [DataMember]
        public IList<MetadataItem> Metadata { get; set; }

        [DataMember]
        public IList<Image> Images { get; set; }

        /// <summary>
        /// Menu item labels (like GLUTEN_FREE).  Format: http://developer.olo.com/doc/10552040867
        /// </summary>
        [DataMember]
        public IList<MenuItemLabel> MenuItemLabels { get; set; }

        /// <summary>
        /// If this product has a label indicating high sodium, this will return it.
        /// </summary>
        public MenuItemLabel SodiumMenuItemLabel => MenuItemLabels?.FirstOrDefault(label => label.IsHighSodium);

        [DataMember]
        public int? MaximumQuantity { get; set; }

        [DataMember]
        public int? MaxCalories { get; set; }

        [DataMember]
        public string CaloriesSeparator { get; set; }

        /// <summary>
        /// Constant false for every product; with no [DataMember] it is never written or read.
        /// </summary>
        public bool AdjustsParentCalories => false;

        [DataMember]
        public string CostOverrideLabel { get; set; }
    }
}
