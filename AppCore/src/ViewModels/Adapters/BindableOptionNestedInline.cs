/*
 * Option whose child modifiers are shown inline as up to three directly pickable choices instead
 * of on a separate screen. On construction it has the shared option group manager build groups
 * from the option's modifiers, keeps the first group, and sets the highlighted choice from
 * whichever child is already selected. Picking a choice toggles it through the manager and then
 * moves the highlight. SelectedOptions reports the highlighted child under this option's id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using MvvmCross;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    /// <summary>
    /// Used for "inline" options groups, should nest child option groups inside the group.
    /// </summary>
    public class BindableOptionNestedInline : BindableOption, IMenuOptionInline
    {
        /// <summary>
        /// Stays null when the option has no modifiers, since the constructor returns before
        /// assigning it.
        /// </summary>
        private readonly IMenuOptionGroup _inlineGroup;
        private readonly IOptionGroupManager _ogm;
        private readonly OptionGroupViewModelBase _viewModel;

        /// <summary>
        /// The inline layout shows at most three choices; HasThirdOption is true only when the
        /// group holds exactly this many.
        /// </summary>
        private const int MaxInlineOptions = 3;


        public BindableOptionNestedInline(Option option, bool isVisible, bool optionGroupSupportsChoiceQuantities, bool allowOptionSelection,
            IOptionGroupManager optionGroupManager, IList<BasketChoice> selectedchoices, bool isSingleSelection, OptionGroupViewModelBase viewModel, bool hideChoicePrices) :
            base(option, isVisible, optionGroupSupportsChoiceQuantities, allowOptionSelection, isSingleSelection, hideChoicePrices)
        {
            _ogm = optionGroupManager;
            _viewModel = viewModel;
            // Missing modifiers are logged as an error, and construction stops with the highlight
            // left at its default value.
            if(option.Modifiers.IsNullOrEmpty())
            {
                Mvx.Resolve<ILogger>().Error(new System.Exception("Should have modifiers populated for inline options"));
                return;
            }

            var selectedOptions = selectedchoices ?? Enumerable.Empty<BasketChoice>();
            // The full selected-choice list is passed on only when one of its choices belongs to
            // this option; otherwise the manager gets null.
            var firstOptionSelectedOptions = selectedOptions.Any(x => x.OptionId == option.Id)
                ? selectedchoices
                : null;
            _ogm.SetOptionGroups(option.Modifiers, viewModel, firstOptionSelectedOptions);

            // Captured right after SetOptionGroups, before a later call on the same manager can
            // replace its groups.
            _inlineGroup = _ogm.OptionGroups.First();
            
            // Third is checked first, and only when three choices exist. Example: children [S, M,
            // L] with M selected gives Second; with none selected, First.
            if (this.HasThirdOption && InlineThirdOption.IsSelected)
				InlineSelection = InlineOptionSelection.Third;
			else if (InlineSecondOption.IsSelected)
				InlineSelection = InlineOptionSelection.Second;
			else
				InlineSelection = InlineOptionSelection.First;
        }

        public InlineOptionSelection InlineSelection
        {
            get { return _inlineSelection; }
            set
            {
                _inlineSelection = value;
                RaisePropertyChanged(() => InlineSelection);
            }
        }

        private InlineOptionSelection _inlineSelection;

        public bool HasThirdOption => _inlineGroup?.Options?.Count == MaxInlineOptions;

        /// <summary>
        /// ElementAtOrDefault yields null for a position past the end, for example the third choice
        /// when there are only two.
        /// </summary>
        public IMenuOption InlineFirstOption => _inlineGroup.Options?.ElementAtOrDefault(0);
        public IMenuOption InlineSecondOption => _inlineGroup.Options?.ElementAtOrDefault(1);
        public IMenuOption InlineThirdOption => _inlineGroup.Options?.ElementAtOrDefault(2);

        /// <summary>
        /// Builds a new one-item selection on each read from the highlighted child, carrying its
        /// id, name and quantity under this option's id.
        /// </summary>
        public OptionSelection SelectedOptions
        {
            get
            {
                var options = new List<OptionSelectionItem>
                {
                    new OptionSelectionItem
                    {
                        Id = _selectedInline.Id,
                        Name = _selectedInline.Name,
                        Quantity = _selectedInline.Quantity,
                    }
                };

                return new OptionSelection
                {
                    Options = options,
                    ParentOptionId = Id
                };
            }
        }

        // This is the "selected" option from InlineFirstOption, InlineSecondOption, or InlineThirdOption
        private IMenuOption _selectedInline
        {
            get
            {
                switch (InlineSelection)
                {
                    case InlineOptionSelection.First:
                        return InlineFirstOption;
                    case InlineOptionSelection.Second:
                        return InlineSecondOption;
                    case InlineOptionSelection.Third:
                        return InlineThirdOption;
                    default:
                        return InlineFirstOption;
                }
            }
        }

        /// <summary>
        /// Creates a new command object on every read.
        /// </summary>
        public IMvxAsyncCommand<object> InlineSelectionCommand => new MvxAsyncCommand<object>(HandleInlineSelection);

        public IList<IMenuOption> InlineOptions => _inlineGroup.Options;

        private async Task HandleInlineSelection(object selection)
        {
            // Accepts the enum itself or any value whose text parses to it, falling back to First.
            // Example: "Second" selects the second choice.
            var selectionAsInlineEnum = selection as InlineOptionSelection? ?? selection.ToString().ToEnum(InlineOptionSelection.First);

            switch (selectionAsInlineEnum)
            {
                case InlineOptionSelection.First:
                    await SelectOption(InlineFirstOption, InlineOptionSelection.First);
                    break;
                case InlineOptionSelection.Second:
                    await SelectOption(InlineSecondOption, InlineOptionSelection.Second);
                    break;
                case InlineOptionSelection.Third:
                    await SelectOption(InlineThirdOption, InlineOptionSelection.Third);
                    break;
            }
        }

        /// <summary>
        /// The toggle is awaited before the highlight moves, so the view updates only after the
        /// manager has applied the change.
        /// </summary>
        private async Task SelectOption(IMenuOption option, InlineOptionSelection selection)
        {
            await _ogm.ToggleOption(option, _viewModel);
            InlineSelection = selection;
        }

        /// <summary>
        /// The first default choice in order wins; the third is considered only when it exists, and
        /// nothing happens when none are default.
        /// </summary>
        public async Task SelectDefault()
        {
            if (InlineFirstOption.IsDefault)
            {
                await SelectOption(InlineFirstOption, InlineOptionSelection.First);
            }
            else if (InlineSecondOption.IsDefault)
            {
                await SelectOption(InlineSecondOption, InlineOptionSelection.Second);
            }
            else if (HasThirdOption && InlineThirdOption.IsDefault)
            {
                await SelectOption(InlineThirdOption, InlineOptionSelection.Third);
            }
        }
    }
}
