/*
 * Wraps one menu Option for option-selection screens, combining the entity's data with display
 * metadata and per-group settings passed in by the creating group. Names and navigation style come
 * from metadata first and fall back to the entity. Selection, quantity and chosen sub-options are
 * local UI state that raises change notifications. Selection is gated by whether the group allows
 * it, and cost hiding combines the group setting with a zero price.
 */
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using MvvmCross.ViewModels;
using MibeRex;
using MibeRex.Entities;
using System.Collections.Generic;
using System.Linq;

namespace AppCore.ViewModels.Adapters
{
    // define this class in terms of IMenuOption so we can bind single and multiselect options
    public class BindableOption : MvxNotifyPropertyChanged, IMenuOption, IQuantifiable, ICalorieItem
    {
        #region Fields

        private readonly Option _option;
        private readonly bool _isVisible;
        private readonly bool _optionGroupSupportsChoiceQuantities;

        private readonly bool _allowOptionSelection;
        private readonly bool _isSingleSelection;

        private readonly bool _hideCost;

        private string _displayGroupOptionName;
        private bool _isSelected;
        private IList<OptionSelectionItem> _selectedSubOptions;
        private int _quantity;

        #endregion

        /// <summary>
        /// The flags come from the owning group: visibility, quantity support, whether selection is
        /// allowed, single-selection mode and whether prices are hidden.
        /// </summary>
        public BindableOption(Option option, bool isVisible, bool optionGroupSupportsChoiceQuantities, bool allowOptionSelection, bool isSingleSelection, bool hideCost)
        {
            _option = option;
            _isVisible = isVisible;
            _optionGroupSupportsChoiceQuantities = optionGroupSupportsChoiceQuantities;
            _allowOptionSelection = allowOptionSelection;
            _isSingleSelection = isSingleSelection;
            _hideCost = hideCost;

            // Fields stays null when the option has no custom fields; otherwise each field is
            // wrapped together with this option's id.
            if (option.Fields != null)
                Fields = option.Fields
                    .Select(field => new BindableOptionCustomField(option.Id, field))
                    .ToList();

            Metadata = new MetadataCollection(option.Metadata);
        }

		public bool IsVisible => _isVisible;

        public bool OptionGroupSupportsChoiceQuantities => _optionGroupSupportsChoiceQuantities;

        #region OLO Properties

        public long Id => _option.Id;
        public decimal Cost => _option.Cost;
        public bool Children => _option.Children;
        public bool IsDefault => _option.IsDefault;

        /// <summary>
        /// A metadata display name overrides the entity name when present.
        /// </summary>
        public string Name => Metadata.DisplayOptionName ?? _option.Name;

        /// <summary>
        /// Converts the metadata string to the enum, with Normal as the fallback.
        /// </summary>
        public NavigationStyle NavigationStyle => Metadata.NavigationStyle.ToEnum(NavigationStyle.Normal);

        public string DisplayGroupName => Metadata.DisplayGroupName;

        /// <summary>
        /// Computed once and cached. Without a display group name, the option name is used. With
        /// one, the metadata group option name is used, falling back to the option name when it is
        /// missing.
        /// </summary>
        public string DisplayGroupOptionName => _displayGroupOptionName ?? (_displayGroupOptionName = !string.IsNullOrEmpty(DisplayGroupName)
            ? Metadata.DisplayGroupOptionName ?? Name
            : Name);

        #endregion

        public IList<BindableOptionCustomField> Fields { get; private set; }

        /// <summary>
        /// Only a selected option that has children can be edited further.
        /// </summary>
        public bool IsEditable => IsSelected && _option.Children;

        public IList<OptionSelectionItem> SelectedSubOptions
        {
            get
            {
                return _selectedSubOptions;
            }
            set
            {
                _selectedSubOptions = value;
                RaisePropertyChanged(() => SelectedSubOptions);
            }
        }
        
        public int Quantity
        {
            get
            {
                return _quantity;
            }
            set
            {
                _quantity = value;
                RaisePropertyChanged(() => Quantity);
            }
        }

        public IEnumerable<Image> Images => _option.Images;

        public MetadataCollection Metadata { get; private set; }       
        /// <summary>
        /// Assigning true while selection is disallowed stores false, yet the change notification
        /// is still raised.
        /// </summary>
        public bool IsSelected { get { return _isSelected; } set { _isSelected = _allowOptionSelection && value; RaisePropertyChanged(() => IsSelected); } }

        public IList<MenuItemLabel> MenuItemLabels => _option.MenuItemLabels;
        /// <summary>
        /// Returns the first high-sodium label, or null when there are no labels or none match.
        /// </summary>
        public MenuItemLabel SodiumMenuItemLabel => _option.MenuItemLabels?.FirstOrDefault(label => label.IsHighSodium);

        public int? BaseCalories => _option.BaseCalories;
        public int? MaxCalories => _option.MaxCalories;
        public string CaloriesSeparator => _option.CaloriesSeparator;

        public bool AdjustsParentCalories => _option.AdjustsParentCalories;
        public bool AdjustsParentPrice => _option.AdjustsParentPrice;

		public bool IsSingleSelection => _isSingleSelection;

		/// <summary>
		/// Example: a choice costing 0.00 hides its price even when the group shows prices.
		/// </summary>
		public bool HideCost => _hideCost || Cost == decimal.Zero;

		public string CostOverrideLabel => _option.CostOverrideLabel;
	}
}
