/*
 * Wraps an OptionGroup for selection screens, turning its options into bindable entries. Each
 * option becomes a flat-inline container, a nested-inline option or a plain option, depending on
 * its metadata, its children and the configured display group style. The entries are then
 * reordered so that options with custom fields come last, and each one is watched for quantity and
 * selection changes. Those changes re-announce SelectedOptions, so bindings recompute the current
 * selection. Group rules such as min and max selects and quantities pass straight through from the
 * entity.
 */
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Services;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using MibeRex;
using MibeRex.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppCore.ViewModels.Adapters
{
    public class BindableOptionGroup : MvxNotifyPropertyChanged, IMenuOptionGroup
	{
        #region Fields

        private readonly OptionGroup _optionGroup;

        #endregion

        /// <summary>
        /// The allowOptionSelection flag and the group's single-selection and hide-cost settings
        /// are pushed into every entry. The selected choices and the view model are forwarded only
        /// to the inline wrappers.
        /// </summary>
        public BindableOptionGroup(OptionGroup optionGroup, bool allowOptionSelection = true, IList<BasketChoice> selectedChoices = null, OptionGroupViewModelBase viewModel = null)
		{
            _optionGroup = optionGroup;
            Options = new List<IMenuOption>();

            Metadata = new MetadataCollection(optionGroup.Metadata);

            // Keyed by display group option name, so options sharing a name collect into one
            // container, placed where the first of them appeared.
            var flatOptionGroups = new Dictionary<string, BindableOptionFlatInline>();

            // A group without options yields an empty Options list.
            var options = _optionGroup.Options ?? new Option[0];

            // These services come from the MvvmCross IoC container, so they must be registered
            // before any group is built. One manager instance is handed to every inline entry
            // created here.
            var ogm = Mvx.IoCProvider.Resolve<IOptionGroupManager>();

            var displayGroupStyle = Mvx.IoCProvider.Resolve<IAppConfiguration>().DisplayGroupStyle;
            var threadService = Mvx.IoCProvider.Resolve<IThreadService>();

            foreach (var option in options)
            {
                var optionMetadata = new MetadataCollection(option.Metadata);
                var displayGroupOptionName = optionMetadata?.DisplayGroupOptionName;

                // Flat inline grouping applies only under the "default" display group style, to
                // options without children that have both a display group name and a display group
                // option name.
                if (displayGroupStyle == "default" && option.Children == false && !string.IsNullOrEmpty(displayGroupOptionName) && !string.IsNullOrEmpty(optionMetadata?.DisplayGroupName))
                {
                    // handle flat inline
                    BindableOptionFlatInline inlineOption = null;
                    if (!flatOptionGroups.ContainsKey(displayGroupOptionName))
                    {
                        inlineOption = new BindableOptionFlatInline(displayGroupOptionName, optionGroup.IsSingleSelection(), ogm, viewModel, threadService);
                        Options.Add(inlineOption);
                        flatOptionGroups[displayGroupOptionName] = inlineOption;
                    }
                    else
                    {
                        inlineOption = flatOptionGroups[displayGroupOptionName];
                    }

                    // never display custom fields on parent option if there is only one option
                    inlineOption.AddOption(new BindableOption(
                        option,
                        (options.Count != 1 || option.Fields == null) || !option.Fields.Any(),
                        SupportsChoiceQuantities,
                        allowOptionSelection,
                        optionGroup.IsSingleSelection(),
                        HideChoiceCost));
                }
                else if (option.Children && optionMetadata != null && optionMetadata.NavigationStyle?.ToEnum(NavigationStyle.Normal) == NavigationStyle.Inline && option.Modifiers != null && option.Modifiers.First().Options.Any(x => x.IsDefault))
                {
                    // Nested inline is chosen for options with children whose navigation style is
                    // Inline and whose first modifier group has a default choice. The visibility
                    // argument is false only when the group holds exactly one option and that
                    // option has fields.
                    Options.Add(new BindableOptionNestedInline(
                        option,
                        (options.Count != 1 || option.Fields == null) || !option.Fields.Any(),
                        SupportsChoiceQuantities,
                        allowOptionSelection,
                        optionGroupManager: ogm,
                        selectedchoices: selectedChoices,
                        isSingleSelection: optionGroup.IsSingleSelection(),
                        viewModel: viewModel,
                        hideChoicePrices: HideChoiceCost));
                }
                else
                {
                    // never display custom fields on parent option if there is only one option
                    Options.Add(new BindableOption(
                        option, 
                        (options.Count != 1 || option.Fields == null) || !option.Fields.Any(),
                        SupportsChoiceQuantities,
                        allowOptionSelection,
                        optionGroup.IsSingleSelection(),
                        HideChoiceCost));
                }
            }

            // OrderBy is stable, so the original order is kept within each half. Example: [A with
            // fields, B, C] becomes [B, C, A].
            Options = Options
                .OrderBy(option => option.Fields != null && option.Fields.Any())
                .ToList();

            // Subscribing after reordering covers every final entry. For flat-inline containers,
            // this watches the container's own Quantity and IsSelected, not those of the options
            // inside it.
            foreach (var option in Options)
            {
                option.WeakSubscribe(() => option.Quantity, OptionChanged);
                option.WeakSubscribe(() => option.IsSelected, OptionChanged);
            }
        }

        /// <summary>
        /// Any quantity or selection change on any entry re-announces SelectedOptions, whichever
        /// property fired.
        /// </summary>
        private async void OptionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            await RaisePropertyChanged(() => SelectedOptions);
        }

        #region OLO Properties

        public long Id => _optionGroup.Id;

        public string Description => _optionGroup.Description;

        public bool Mandatory => _optionGroup.Mandatory;

        public int? MinSelects => _optionGroup.MinSelects;

        public int? MaxSelects => _optionGroup.MaxSelects;

        public bool SupportsChoiceQuantities => _optionGroup.SupportsChoiceQuantities;

        public int? MinAggregateQuantity => _optionGroup.MinAggregateQuantity;

        public int? MaxAggregateQuantity => _optionGroup.MaxAggregateQuantity;

        public int? MinChoiceQuantity => _optionGroup.MinChoiceQuantity;

        public int? MaxChoiceQuantity => _optionGroup.MaxChoiceQuantity;

        public bool HideChoiceCost => _optionGroup.HideChoiceCost;

        public string CostOverrideLabel => _optionGroup.CostOverrideLabel;
        #endregion

        /// <summary>
        /// Re-evaluated on every read, so it always reflects the entries' current IsSelected
        /// values.
        /// </summary>
        public IEnumerable<IMenuOption> SelectedOptions => Options.Where(o => o.IsSelected);

        public bool AutoContinue
        {
            get
            {
                // A missing or unparseable value leaves autoContinue false; "True" or "true"
                // yields true, "yes" yields false.
                bool.TryParse(Metadata.AutoContinue, out var autoContinue);
                return autoContinue;
            }
        }

        public string ExplanationText => _optionGroup.ExplanationText;

        public bool HasExplanationText => !string.IsNullOrEmpty(ExplanationText);

        public IList<IMenuOption> Options { get; set; }

        public MetadataCollection Metadata { get; private set; }

        /// <summary>
        /// A null MinSelects counts as no minimum, so such a group is required only when it is
        /// mandatory.
        /// </summary>
        public bool IsRequired() => Mandatory || (MinSelects.HasValue && MinSelects.Value > 0);
	}
}
