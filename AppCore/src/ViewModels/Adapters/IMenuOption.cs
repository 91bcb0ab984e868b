/*
 * Describes one selectable menu choice for MvvmCross binding: its identity, name, cost and labels,
 * images, selection and default state, nested sub-option selections and custom fields. It also
 * inherits a quantity from IQuantifiable, calorie data from ICalorieItem and property-change
 * notification from IMvxNotifyPropertyChanged.
 */
using System.Collections.Generic;
using MvvmCross.ViewModels;

using AppCore.Configuration;
using AppCore.Data.Entities;
using MibeRex;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    public interface IMenuOption : IMvxNotifyPropertyChanged, IQuantifiable, ICalorieItem
    {
        bool IsVisible { get; }
        bool OptionGroupSupportsChoiceQuantities { get; }
        long Id { get; }
        decimal Cost { get; }
        /// <summary>
        /// Children is a flag here, not a list of child options.
        /// </summary>
        bool Children { get; }
        bool IsDefault { get; }
        string Name { get; }
        string CostOverrideLabel { get; }
        NavigationStyle NavigationStyle { get; }
        string DisplayGroupName { get; }
        string DisplayGroupOptionName { get; }
        IList<BindableOptionCustomField> Fields { get; }
        MetadataCollection Metadata { get; }
        /// <summary>
        /// IsSelected and SelectedSubOptions are the only setters declared in this interface, so
        /// views change selection through them.
        /// </summary>
        bool IsSelected { get; set; }
        bool IsEditable { get; }
        IList<OptionSelectionItem> SelectedSubOptions { get; set; }
        IEnumerable<Image> Images { get; }
        IList<MenuItemLabel> MenuItemLabels { get; }
        MenuItemLabel SodiumMenuItemLabel { get; }
        bool AdjustsParentPrice { get; }
        bool IsSingleSelection { get; }
        bool HideCost { get; }
    }
}
