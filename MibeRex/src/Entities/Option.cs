using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
    /// <summary>
    /// A modifier choice on a menu item. Its Modifiers can nest further option groups, so options
    /// form a tree.
    /// </summary>
    [DataContract]
    public class Option : ICalorieItem
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool IsDefault { get; set; }

        /// <summary>
        /// A flag only; the child groups themselves are in Modifiers.
        /// </summary>
        [DataMember]
        public bool Children { get; set; }

        [DataMember]
        public decimal Cost { get; set; }

        [DataMember]
        public IList<OptionGroup> Modifiers { get; set; }

        [DataMember]
        public IList<OptionCustomField> Fields { get; set; }

        [DataMember]
        public IList<MetadataItem> Metadata { get; set; }

        [DataMember]
        public IList<Image> Images { get; set; }

        [DataMember]
        public IList<MenuItemLabel> MenuItemLabels { get; set; }

        /// <summary>
        /// This property applies to the given menu item option
        /// and is not a summation of the calories and any required
        /// modifiers options.
        /// </summary>
        [DataMember]
        public int? BaseCalories { get; set; }

        /// <summary>
        /// Max Calories is a summation of the calories for the
        /// menu item itself selected, any modifiers groups that are
        /// required, and the marked max calories for options that allow
        /// selecting them multiple times.
        /// </summary>
        [DataMember]
        public int? MaxCalories { get; set; }

        /// <summary>
        /// Text placed between calorie figures when showing a range, for example between
        /// BaseCalories and MaxCalories.
        /// </summary>
        [DataMember]
        public string CaloriesSeparator { get; set; }

        /// <summary>
        /// Refers to whether this modifier option "bumps" its parent (menu item) calorie number
        /// </summary>
        [DataMember]
        public bool AdjustsParentCalories { get; set; }

        /// <summary>
        /// Refers to whether this modifier option "bumps" its parent price
        /// </summary>
        [DataMember]
        public bool AdjustsParentPrice { get; set; }

        /// <summary>
        /// This property refers to a label that will be displayed in place of the cost of the option
        /// </summary>
        [DataMember]
        public string CostOverrideLabel { get; set; }
    }

    /// <summary>
    /// A free-text field on an option; MaxLength limits the length of what is entered.
    /// </summary>
    [DataContract]
    public class OptionCustomField
    {
        [DataMember]
        public long Id { get; set; }
        
        [DataMember]
        public bool IsRequired { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public int MaxLength { get; set; }
    }
}
