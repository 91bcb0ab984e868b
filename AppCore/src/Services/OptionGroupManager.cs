/*
 * Manages a product's option groups. It wraps option-group entities in bindable groups and
 * restores earlier picks from basket choices, cached sub-selections or defaults. It applies
 * single-choice and quantity selection rules and reports the combined selection, including nested
 * sub-options and custom field values. Sub-option picks are held per parent option id, both in
 * this instance and in the view model's StateManager cache. Those picks survive navigation to
 * nested or selectable option views and return with their results. SetOptionGroups must run first,
 * because most other members read OptionGroups.
 */
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Messaging.Messages;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Vendor;
using AppCore.ViewModels;
using Humanizer;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using MibeRex.Entities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace AppCore.Services
{
    /// <summary>
    /// Raises PropertyChanged for OptionGroups and ValidRequiredGroupsCount, so bindings can follow
    /// group replacement and validation progress.
    /// </summary>
    public class OptionGroupManager :
        IOptionGroupManager, INotifyPropertyChanged
    {
        public const int OptionGroupError = 101;

        /// <summary>
        /// Resolved from the MvvmCross container when the instance is created. Only DeselectOption
        /// publishes through it; ProcessSuboptionsSelection publishes through the view model's own
        /// Messenger instead.
        /// </summary>
        private IMvxMessenger _messenger = Mvx.Resolve<IMvxMessenger>();
        /// <summary>
        /// Sub-option picks keyed by the parent option's Id. Basket restore, SelectOption,
        /// ToggleOptionGroup, nested-view results and ToggleSubOption fill it, and DeselectOption
        /// clears an entry. GetCurrentOptionSelections merges every entry into the reported
        /// selection.
        /// </summary>
        private readonly IDictionary<long, IList<OptionSelectionItem>> _selectedSubOptionIds =
            new Dictionary<long, IList<OptionSelectionItem>>();
        /// <summary>
        /// Custom field values from nested views, keyed by parent option Id. GetSelectedOptions
        /// adds all entries to the result; DeselectOption removes the parent's entry.
        /// </summary>
        private readonly IDictionary<long, IList<CustomFieldValue>> _selectedSubCustomFields =
            new Dictionary<long, IList<CustomFieldValue>>();

        private IList<IMenuOptionGroup> _optionGroups;
        /// <summary>
        /// Replaced as a whole by SetOptionGroups; the setter notifies listeners.
        /// </summary>
        public IList<IMenuOptionGroup> OptionGroups
        {
            get => _optionGroups;
            private set
            {
                _optionGroups = value;
                RaisePropertyChanged(nameof(OptionGroups));
            }
        }

        /// <summary>
        /// Builds a new filtered list on each access and yields null until OptionGroups has been
        /// set.
        /// </summary>
        public IList<IMenuOptionGroup> RequiredOptionGroups => _optionGroups?.Where(optionGroup => optionGroup.IsRequired()).ToList();

        private int _validRequiredGroupsCount;
        /// <summary>
        /// Written only by ValidateOptions, which recounts it from zero on each run.
        /// </summary>
        public int ValidRequiredGroupsCount
        {
            get => _validRequiredGroupsCount;
            private set
            {
                _validRequiredGroupsCount = value;
                RaisePropertyChanged(nameof(ValidRequiredGroupsCount));
            }
        }

        /// <summary>
        /// A rule counts only for items where AppliesTo holds, and fails when IsValid is false;
        /// GenerateMessage then builds the user-facing text for that item.
        /// </summary>
        private class ValidationRule<T>
        {
            public Predicate<T> AppliesTo { get; private set; }

            public Predicate<T> IsValid { get; private set; }

            public Func<T, string> GenerateMessage { get; private set; }

            public ValidationRule(
                Predicate<T> appliesTo,
                Predicate<T> isValid,
                Func<T, string> generateMessage)
            {
                AppliesTo = appliesTo;
                IsValid = isValid;
                GenerateMessage = generateMessage;
            }
        }

        /// <summary>
        /// Static because the rule lambdas and the static message helpers below all read it.
        /// </summary>
        private static IMvxLanguageBinder _language = Mvx.Resolve<IMvxLanguageBinder>();
        /// <summary>
        /// List order matters: ValidateGroup reports the first rule that applies and fails. A
        /// mandatory group with visible options but nothing selected therefore gets the "please
        /// make a selection" text before any min/max message. For MinSelects 2 with one selected
        /// option, the first rule does not apply (not mandatory) or passes, and the second fails.
        /// Nullable comparisons against MinSelects/MaxSelects are only reached when the value is
        /// set.
        /// </summary>
        private readonly IList<ValidationRule<IMenuOptionGroup>> _groupValidationRules =
            new List<ValidationRule<IMenuOptionGroup>>
            {
                new ValidationRule<IMenuOptionGroup>(            // M-S Group where none is selected
                    group => group.Mandatory && group.Options.Any(option => option.IsVisible),
                    group => group.Options.Any(option => option.IsSelected),
                    group => _language.GetText("OptionGroupManager_Validation_PleaseMakeSelectionFor", getGroupDescription(group))),
                new ValidationRule<IMenuOptionGroup>(            // Minimum Selections not met
                    group => group.MinSelects != null,
                    group => group.Options.Count(option => option.IsSelected) >= group.MinSelects,
                    getSelectionValidationMessage),
                new ValidationRule<IMenuOptionGroup>(            // Maximum Selections exceeded
                    group => group.MaxSelects != null,
                    group => group.Options.Count(option => option.IsSelected) <= group.MaxSelects,
                    getSelectionValidationMessage)
            };
        /// <summary>
        /// The length rule is checked only for non-blank values with a positive MaxLength, and it
        /// measures the trimmed value. With MaxLength 5, "  abcdef " trims to 6 characters and
        /// fails, while "abc  " trims to 3 and passes. A blank required field hits the first rule
        /// instead.
        /// </summary>
        private readonly IList<ValidationRule<BindableOptionCustomField>> _customFieldValidationRules =
            new List<ValidationRule<BindableOptionCustomField>>
            {
                new ValidationRule<BindableOptionCustomField>(     // Required-Field not completed
                    field => field.IsRequired,
                    field => !string.IsNullOrWhiteSpace(field.Value),
                    field => _language.GetText("OptionGroupManager_Validation_PleaseFillOut", field.Label)),
                new ValidationRule<BindableOptionCustomField>(      // Field exceeds maximum length
                    field => !string.IsNullOrWhiteSpace(field.Value) && field.MaxLength > 0,
                    field => field.Value.Trim().Length <= field.MaxLength,
                    field => _language.GetText("OptionGroupManager_Validation_EnterXCharacterOrLessForY", field.MaxLength, field.Label))
            };

        /// <summary>
        /// Order of steps: build bindable groups, restore from basket choices, then cached
        /// sub-selections or defaults, then attach field listeners, then validate. Listeners are
        /// attached only after restoring, so values loaded into custom fields from the basket do
        /// not trigger selection.
        /// </summary>
        public async Task SetOptionGroups(
            IList<OptionGroup> optionGroups,
            OptionGroupViewModelBase viewModel,
            IList<BasketChoice> selectedChoices = null,
            bool allowOptionSelection = true,
            long? parentOptionId = null)
        {
            // Every call rebuilds all bindable groups, so earlier selection state on the old
            // objects is dropped.
            OptionGroups = optionGroups.Select(group =>
                new BindableOptionGroup(group,
                    allowOptionSelection,
                    selectedChoices,
                    viewModel)).ToList<IMenuOptionGroup>();

            // Be sure to save associated prelected choices for future loading of suboptions
            if (viewModel != null && viewModel.StateManager.BasketChoice == null && selectedChoices != null)
            {
                // Only stored when the state manager holds no choices yet, so the first set of
                // preselected choices seen is the one kept for later sub-option screens.
                viewModel.StateManager.BasketChoice = selectedChoices.ToList();
            }

            // Check caches for basket and suboption selections
            var basketChoices = selectedChoices ?? viewModel?.StateManager.BasketChoice;
            // Basket restore happens only for a parent id of 0 or one that appears among the
            // choices' OptionIds; otherwise defaults may be selected below.
            var shouldSelectDefaults = true;
            if (basketChoices != null && viewModel != null && (parentOptionId == 0 || basketChoices.Any(choice => choice.OptionId == parentOptionId)))
            {
                // Restoring from the basket replaces default selection, but cached sub-selections
                // for this parent are still applied next.
                await ProcessBasketChoices(viewModel, parentOptionId, basketChoices);

                // No need to reselection defaults when loading from a cache
                shouldSelectDefaults = false;
            }

            // Load selections for suboptions from a cache save
            if (TryGetCachedSelections(viewModel, parentOptionId, out var optionSelectionItems))
            {
                // Get suboptions from cache
                await SelectCachedSubOptions(viewModel, optionSelectionItems);
            }
            else if (shouldSelectDefaults)
            {
                // Preselect any default options
                await SelectDefaultOptions(optionGroups, viewModel);
            }

            // Apply event listeners for custom fields
            var optionsWithCustomFields = OptionGroups
                .SelectMany(group => group.Options)
                .Where(option => option.Fields != null && option.Fields.Any());
            foreach (var optionWithCustomFields in optionsWithCustomFields)
            {
                foreach (var customField in optionWithCustomFields.Fields)
                {
                    // Typing a non-blank value into a field of an unselected option toggles that
                    // option without validation. A plain option is selected, while a non-inline
                    // option with children opens the nested options view. Already selected options
                    // are skipped, because toggling them would deselect.
                    customField.PropertyChanged += async (sender, e) =>
                    {
                        if (e.PropertyName == nameof(BindableOptionCustomField.Value) && !optionWithCustomFields.IsSelected && !string.IsNullOrWhiteSpace(customField.Value))
                        {
                            await ToggleOption(optionWithCustomFields, viewModel, false);
                        }
                    };
                }
            }

            // Validate options
            ValidateOptions(true);
        }

        /// <summary>
        /// Marks matching options selected with the basket quantities and rebuilds each parent's
        /// sub-option list from indentation. It then selects matching inline options and copies
        /// stored custom field values into the bindable fields.
        /// </summary>
        private async Task ProcessBasketChoices(OptionGroupViewModelBase viewModel, long? parentOptionId,
            IList<BasketChoice> basketChoices)
        {
            // Built from the unsorted list passed in; the join is lazy and reads that original
            // list when the loop enumerates it. An option that matches several choices yields one
            // pair per choice.
            var selectedOptionPairs = OptionGroups
                .SelectMany(group => group.Options)
                .Join(basketChoices, option => option.Id, choice => choice.OptionId,
                    (option, choice) => new { Option = option, BasketChoice = choice });

            // Sorting by Metric puts each parent's sub-choices right after it, which the
            // index-and-indent walk below depends on.
            basketChoices = basketChoices.OrderBy(c => c.Metric).ToList();

            // The cache test below uses the parentOptionId argument for every pair, not the pair's
            // own option Id.
            foreach (var selectedOptionPair in selectedOptionPairs)
            {
                // Load selections for suboptions from basket choices
                if (TryGetCachedSelections(viewModel, parentOptionId, out var cachedOptionSelections))
                {
                    await SelectCachedSubOptions(viewModel, cachedOptionSelections);
                }
                else
                {
                    selectedOptionPair.Option.IsSelected = true;
                    selectedOptionPair.Option.Quantity = selectedOptionPair.BasketChoice.Quantity;
                }

                // Build list of sub options for caching
                var choiceIndex = basketChoices.IndexOf(selectedOptionPair.BasketChoice);
                // Takes the choices after the parent while they are indented deeper. With Metric
                // order A(indent 0), B(1), C(2), D(0), A's sub-options are B and C, and the walk
                // stops at D.
                var selectedSubOptionIds = basketChoices
                    .Skip(choiceIndex + 1)
                    .TakeWhile(subChoice => subChoice.Indent > selectedOptionPair.BasketChoice.Indent)
                    .ToList();

                if (selectedSubOptionIds.Any())
                {
                    _selectedSubOptionIds[selectedOptionPair.Option.Id] = selectedSubOptionIds
                        .Select(m => new OptionSelectionItem
                        {
                            Id = m.OptionId,
                            Quantity = m.Quantity,
                            Name = m.Name
                        })
                        .ToList();

                    // ParentOptionId equals the option's Id, so ProcessSuboptionsSelection also
                    // writes these items into the state manager cache under that Id.
                    var optionSelection = new OptionSelection
                    {
                        Options = _selectedSubOptionIds[selectedOptionPair.Option.Id],
                        ParentOptionId = selectedOptionPair.Option.Id
                    };

                    ProcessSuboptionsSelection(optionSelection, selectedOptionPair.Option, viewModel);
                }
            }

            // Load inline selections from basket choices
            var selectedInlineOptionData = OptionGroups
                .SelectMany(group => group.Options)
                .Where(option => option is IMenuOptionInline) // Select all inline options whether selected or not
                .Select(container => container as IMenuOptionInline)
                .SelectMany(container => container.InlineOptions
                    .Select(option => new { Container = container, Option = option }))
                .Join(basketChoices, container => container.Option.Id, choice => choice.OptionId,
                    (container, choice) => new { Container = container.Container, Option = container.Option, BasketChoice = choice });

            foreach (var selectedInlineOption in selectedInlineOptionData)
            {
                // Passes the container Id with the inline option so SelectCachedSubOptions can
                // select the top-level container and then run its inline selection command.
                var optionSelections = new List<OptionSelectionItem>
                {
                    new OptionSelectionItem
                    {
                        Id = selectedInlineOption.Container.Id
                    },
                    new OptionSelectionItem
                    {
                        Id = selectedInlineOption.Option.Id,
                        Name = selectedInlineOption.Option.Name,
                        Quantity = selectedInlineOption.BasketChoice.Quantity
                    }
                };

                await SelectCachedSubOptions(viewModel, optionSelections);
            }

            // Load custom fields from basket choices
            var customFieldsWithValues = basketChoices.SelectMany(choice => choice.CustomFields ?? new List<BasketChoiceCustomField>());
            // Choices without custom fields add nothing. Each bindable field whose Id matches a
            // stored FieldId takes that stored value.
            var customFieldPairs = GetCustomFields()
                .Join(customFieldsWithValues, customField => customField.Id, customFieldWithValue => customFieldWithValue.FieldId,
                    (customField, customFieldWithValue) => new { Field = customField, Value = customFieldWithValue.Value });

            foreach (var pair in customFieldPairs)
                pair.Field.Value = pair.Value;
        }

        /// <summary>
        /// A true result needs a view model, an existing cache, a parent id and a cache entry under
        /// that id. On the false path the out value may be an empty list or null, so callers read
        /// it only when true.
        /// </summary>
        private bool TryGetCachedSelections(OptionGroupViewModelBase viewModel, long? parentOptionId, out List<OptionSelectionItem> cachedSelections)
        {
            cachedSelections = new List<OptionSelectionItem>();
            return viewModel != null
                && viewModel.StateManager.OptionSelectionItemsCache != null
                && parentOptionId.HasValue
                && viewModel.StateManager.OptionSelectionItemsCache.TryGetValue(parentOptionId.Value, out cachedSelections);
        }

        /// <summary>
        /// Only top-level options in OptionGroups whose Id is listed are selected, with the listed
        /// quantity or 1 when no item matches. Each one receives its own cached sub-items from the
        /// state manager, and none of these selections validates. SingleOrDefault throws if an Id
        /// appears twice in the items.
        /// </summary>
        private Task SelectCachedSubOptions(OptionGroupViewModelBase viewModel, List<OptionSelectionItem> optionSelectionItems)
        {
            var optionIds = optionSelectionItems.Select(i => i.Id).ToList();
            var subOptions = OptionGroups
                .SelectMany(group => group.Options)
                .Where(option => optionIds.Contains(option.Id));

            foreach (var selectedOption in subOptions)
            {
                var optionSelectionItem = optionSelectionItems?.SingleOrDefault(o => o.Id == selectedOption.Id);
                // Expects viewModel to be non-null. A cached
                // entry under this option's Id becomes its own sub-selection.
                List<OptionSelectionItem> selectedSubItems = null;
                viewModel.StateManager.OptionSelectionItemsCache?.TryGetValue(selectedOption.Id, out selectedSubItems);
                SelectOption(selectedOption, optionSelectionItem == null ? 1 : optionSelectionItem.Quantity, false, selectedSubItems, viewModel);

                // For an inline option, the first of its three inline choices found in the list
                // decides the position. Returning that command's task ends the method, so no
                // further options from this enumeration are visited.
                if (selectedOption is IMenuOptionInline inlineOption)
                {
                    if (optionIds.Contains(inlineOption.InlineFirstOption.Id))
                    {
                        return inlineOption.InlineSelectionCommand.ExecuteAsync(InlineOptionSelection.First);
                    }
                    else if (optionIds.Contains(inlineOption.InlineSecondOption.Id))
                    {
                        return inlineOption.InlineSelectionCommand.ExecuteAsync(InlineOptionSelection.Second);
                    }
                    else if (optionIds.Contains(inlineOption.InlineThirdOption.Id))
                    {
                        return inlineOption.InlineSelectionCommand.ExecuteAsync(InlineOptionSelection.Third);
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only default options that are inline or have no children are selected, each with
        /// quantity 1 and no validation, because options with children need the nested view to be
        /// completed. In a mandatory group or one with MaxSelects 1, each default deselects the one
        /// before it, so the last one enumerated stays selected.
        /// </summary>
        private Task SelectDefaultOptions(IList<OptionGroup> optionGroups, OptionGroupViewModelBase viewModel)
        {
            // Get list of preselected options
            var selectedOptionIds = optionGroups
                .SelectMany(group => group.Options)
                .Where(option => option.IsDefault)
                .Select(option => option.Id)
                .ToList();

            // Find all preselected options that are inline or have no children
            var selectedOptions = OptionGroups
                .SelectMany(group => group.Options)
                .Where(option => selectedOptionIds.Contains(option.Id) &&
                    (option.NavigationStyle == NavigationStyle.Inline || !option.Children));
            foreach (var selectedOption in selectedOptions)
            {
                SelectOption(selectedOption, 1, false, null, viewModel);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Lazy; it reads OptionGroups when enumerated and expects it to be set.
        /// </summary>
        private IEnumerable<BindableOptionCustomField> GetCustomFields()
        {
            return OptionGroups
                    .SelectMany(group => group.Options)
                    .Where(option => option.Fields != null && option.Fields.Any())
                    .SelectMany(option => option.Fields);
        }

        /// <summary>
        /// Custom fields are kept only when non-blank and owned by an option in the current
        /// selection. The sub-option field values held per parent option are then appended.
        /// </summary>
        public OptionSelection GetSelectedOptions(long? parentOptionId = null)
        {
            // Get selected options for the current group
            var currentOptionSelections = GetCurrentOptionSelections();
            var selectedOptionIds = currentOptionSelections.Select(option => option.Id);

            // Get selected custom fields
            var customFields = GetCustomFields()
                    .Where(field => !string.IsNullOrWhiteSpace(field.Value) && selectedOptionIds.Contains(field.OptionId))
                    .Select(field => new CustomFieldValue
                    {
                        OptionId = field.OptionId,
                        Id = field.Id,
                        Value = field.Value
                    })
                    .Union(_selectedSubCustomFields.SelectMany(pair => pair.Value ?? new List<CustomFieldValue>()))
                    .ToList();

            // Return wrapped in an object that includes the parent option id with which these options are associated
            return new OptionSelection
            {
                ParentOptionId = parentOptionId,
                Options = currentOptionSelections.ToList(),
                CustomFieldValues = customFields
            };
        }

        /// <summary>
        /// Combines, in order, the selected top-level options, then every stored sub-option list,
        /// then the picks inside selected inline options. Grouping by Id keeps the first entry. If
        /// option 7 is selected with quantity 2 and also appears in a sub-option list with quantity
        /// 1, the reported quantity is 2.
        /// </summary>
        private IList<OptionSelectionItem> GetCurrentOptionSelections()
        {
            var optionSelections = (OptionGroups ?? new List<IMenuOptionGroup>())
                .SelectMany(group => group.Options)
                .Where(option => option is IMenuOptionInline && option.IsSelected)
                .SelectMany(option => (option as IMenuOptionInline).SelectedOptions.Options);

            var currentSelection = (OptionGroups ?? new List<IMenuOptionGroup>())
                .SelectMany(group => group.Options)
                .Where(option => option.IsSelected)
                .Select(option => new OptionSelectionItem
                {
                    Id = option.Id,
                    Quantity = option.Quantity,
                    Name = option.Name
                })
                .Union(_selectedSubOptionIds.Values
                    .Where(suboptions => suboptions != null)
                    .SelectMany(suboptions => suboptions))
                .Union(optionSelections)
                .GroupBy(k => k.Id, (k, v) => v.First())
                .ToList();

            return currentSelection;
        }

        /// <summary>
        /// With requiredOnly, only required groups are checked and each valid one is counted.
        /// Otherwise every group is checked, but only valid required groups are counted. The first
        /// group failure is returned, and custom fields are validated only when no group fails.
        /// </summary>
        public CommandValidationResult ValidateOptions(bool requiredOnly = false)
        {
            var validRequiredGroupsCount = 0;

            // Before groups are loaded, the count resets to 0 and validation passes.
            if (OptionGroups == null)
            {
                ValidRequiredGroupsCount = validRequiredGroupsCount;
                return CommandValidationResult.Success();
            }

            var groupsToValidate = requiredOnly ? RequiredOptionGroups : OptionGroups;

            // Critical that this is not .All as all groups should still recorded as valid even when an earlier one is invalid
            CommandValidationResult firstFailureResult = null;

            foreach (var group in groupsToValidate)
            {
                var optionValidationResult = ValidateGroup(group);
                if (optionValidationResult.IsValid && (requiredOnly || group.IsRequired()))
                {
                    validRequiredGroupsCount++;
                }
                else if (!optionValidationResult.IsValid && firstFailureResult == null)
                {
                    firstFailureResult = optionValidationResult;
                }
            }

            ValidRequiredGroupsCount = validRequiredGroupsCount;

            return firstFailureResult ?? ValidateCustomFields(groupsToValidate);
        }

        /// <summary>
        /// Rules are tried in list order and the first one that applies and fails supplies the
        /// message.
        /// </summary>
        private CommandValidationResult ValidateGroup(IMenuOptionGroup optionGroup)
        {
            var failedValidationRule = _groupValidationRules
                .Where(rule => rule.AppliesTo(optionGroup) && !rule.IsValid(optionGroup))
                .FirstOrDefault();

            return failedValidationRule != null
                ? CommandValidationResult.Failure(failedValidationRule.GenerateMessage(optionGroup))
                : CommandValidationResult.Success();
        }

        /// <summary>
        /// Fields are checked in option order and the first failing field ends the check. Only
        /// fields of options whose Id is in the current selection are checked, including Ids
        /// reached through sub-option lists.
        /// </summary>
        private CommandValidationResult ValidateCustomFields(IList<IMenuOptionGroup> optionGroups)
        {
            var selectedOptionIds = GetCurrentOptionSelections()
                .Select(option => option.Id)
                .ToList();

            var filledOutFields = OptionGroups.SelectMany(group => group.Options)
                .SelectMany(option => option.Fields ?? new List<BindableOptionCustomField>())
                .Where(field => selectedOptionIds.Contains(field.OptionId));
            foreach (var field in filledOutFields)
            {
                var failedValidationRule = _customFieldValidationRules
                    .Where(rule => rule.AppliesTo(field) && !rule.IsValid(field))
                    .FirstOrDefault();

                if (failedValidationRule != null)
                    return CommandValidationResult.Failure(failedValidationRule.GenerateMessage(field));
            }

            return CommandValidationResult.Success();
        }

        /// <summary>
        /// Only groups that support choice quantities open the selectable options view. When the
        /// view returns a result, every option in the group is selected with the returned quantity
        /// or deselected, with validation each time. A null result, such as a cancel, leaves the
        /// group unchanged.
        /// </summary>
        public Task ToggleOptionGroup(IMenuOptionGroup optionGroup, OptionGroupViewModelBase viewModel)
        {
            if (!optionGroup.SupportsChoiceQuantities)
                return Task.CompletedTask;

            return viewModel.ShowSubViewModel<SelectableOptionsViewModel, OptionSelection, SelectableOptionsViewModel.NavigationParameters>(
                    new SelectableOptionsViewModel.NavigationParameters(optionGroup.Id, viewModel.VendorId),
                    new Action<OptionSelection>(result =>
                    {
                        if (result == null)
                            return;

                        var group = OptionGroups.First(og => og.Id == optionGroup.Id);
                        // ToDictionary throws if the result lists the same option Id twice.
                        var optionSelections = result.Options.ToDictionary(o => o.Id);
                        foreach (var option in group.Options)
                        {
                            if (optionSelections.TryGetValue(option.Id, out var selectedOption))
                            {
                                SelectOption(option, selectedOption.Quantity, true, null, viewModel);

                                // A selected option with children stores every other returned item
                                // as its sub-options.
                                if (option.Children)
                                {
                                    var suboptions = result.Options.Where(opt => opt.Id != option.Id).ToList();
                                    _selectedSubOptionIds[option.Id] = suboptions;
                                }
                            }
                            else
                            {
                                DeselectOption(option, viewModel, true);
                            }
                        }
                    }),
                    new Dictionary<string, string>
                    {
                        { "__START_MODAL_STACK__", "" }
                    });
        }

        public Task ToggleOption(IMenuOption option, OptionGroupViewModelBase viewModel)
        {
            return ToggleOption(option, viewModel, true);
        }

        /// <summary>
        /// A selected option is deselected. An unselected non-inline option with children opens the
        /// nested view and is selected only when that view returns. Any other option is selected
        /// with quantity 1.
        /// </summary>
        private Task ToggleOption(IMenuOption option, OptionGroupViewModelBase viewModel, bool validateIfRequired)
        {
            if (option.IsSelected)
            {
                DeselectOption(option, viewModel, validateIfRequired);
                return Task.CompletedTask;
            }

            if (option.Children && !(option is IMenuOptionInline))
                return ShowNestedOptionsView(option, viewModel);

            SelectOption(option, validateIfRequired: validateIfRequired, viewModel: viewModel);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only editable, non-inline options can reopen the nested view to change their
        /// sub-options.
        /// </summary>
        public Task EditOption(IMenuOption option, OptionGroupViewModelBase viewModel)
        {
            if (!option.IsEditable || option is IMenuOptionInline)
            {
                return Task.CompletedTask;
            }

            return ShowNestedOptionsView(option, viewModel);
        }

        /// <summary>
        /// Sends the product context with the option so the nested view can build its screen, and
        /// passes the returned selection to ProcessNestedOptionsViewModelResult.
        /// </summary>
        private Task ShowNestedOptionsView(IMenuOption option, OptionGroupViewModelBase viewModel)
        {
            return viewModel.ShowSubViewModel<NestedOptionsViewModel, OptionSelection, NestedOptionsViewModel.NavigationParameters>(
                    new NestedOptionsViewModel.NavigationParameters(option.Id, viewModel.VendorId, option.DisplayGroupOptionName, viewModel.ProductId, viewModel.ProductQuantity, viewModel.ProductSpecialInstructions, viewModel.ProductRecipientName, viewModel.BasketProductId),
                    new Func<OptionSelection, Task>(result => ProcessNestedOptionsViewModelResult(result, option, viewModel)),
                    new Dictionary<string, string>
                    {
                        { "__START_MODAL_STACK__", "" }
                    });
        }

        /// <summary>
        /// Marks nested options as loaded even when the result is null, so that flag is set on
        /// cancel too. On a result, the parent option is selected with the returned sub-options and
        /// custom fields. The option is then removed from the option-group-manager cache before the
        /// auto-continue checks.
        /// </summary>
        private async Task ProcessNestedOptionsViewModelResult(OptionSelection result, IMenuOption option, OptionGroupViewModelBase viewModel)
        {
            if (viewModel is ProductViewModelBase productViewModelBase)
            {
                productViewModelBase.NestedOptionsLoaded = true;
            }

            if (result == null)
                return;

            _selectedSubOptionIds[option.Id] = result.Options;
            _selectedSubCustomFields[option.Id] = result.CustomFieldValues;
            ProcessSuboptionsSelection(result, option, viewModel);
            SelectOption(option, validateIfRequired: true, viewModel: viewModel);

            var targetGroup = GetOptionGroup(option);
            // Removing this option first means the check below sees only the other cached
            // managers.
            var ogmCache = viewModel.StateManager.OptionGroupManagerCache;
            RemoveCurrentOgmFromCache(ogmCache, option.Id);

            if (targetGroup != null && targetGroup.AutoContinue)
            {
                if (ogmCache != null &&
                    ogmCache.Any(items => !items.Value.AutoContinue) &&
                    viewModel?.ContinueCommand is IMvxAsyncCommand<object> asyncContinueCommand)
                {
                    // when returning to the OGM slides, clicking continue button
                    // will also iterate over other unaffected OGMs with cached results
                    await asyncContinueCommand.ExecuteAsync(null);
                    return;
                }

                if (viewModel?.AutoContinueCommand is IMvxAsyncCommand<object> asyncAutoContinueCommand)
                {
                    // OGM is clearing the ogm stack of all cached selections so this
                    // option is resetting back to the start of the call chain
                    await asyncAutoContinueCommand.ExecuteAsync(null);
                    return;
                }
            }
        }

        /// <summary>
        /// Applies a nested result the same way as ProcessNestedOptionsViewModelResult, without
        /// touching the cache or running continue commands. A null result is ignored.
        /// </summary>
        public void ProcessAutoContinueOptions(OptionSelection result, IMenuOption option, OptionGroupViewModelBase viewModel)
        {
            if (result == null)
                return;

            _selectedSubOptionIds[option.Id] = result.Options;
            _selectedSubCustomFields[option.Id] = result.CustomFieldValues;
            ProcessSuboptionsSelection(result, option, viewModel);
            SelectOption(option, validateIfRequired: true, viewModel: viewModel);
        }

        /// <summary>
        /// A null cache or a missing key leaves everything unchanged.
        /// </summary>
        private void RemoveCurrentOgmFromCache(IDictionary<long, OptionGroupManagerCacheItem> ogmCache, long optionId)
        {
            if (ogmCache != null &&
                ogmCache.TryGetValue(optionId, out var ogmCacheItem))
            {
                ogmCache.Remove(optionId);
            }
        }

        /// <summary>
        /// Without a view model, nothing happens, not even assigning SelectedSubOptions. A change
        /// message goes out only when the new sub-options are non-empty.
        /// </summary>
        private void ProcessSuboptionsSelection(OptionSelection optionSelection, IMenuOption option, OptionGroupViewModelBase viewModel)
        {
            if (viewModel is null)
                return;

            // Assign current options to parent
            option.SelectedSubOptions = optionSelection.Options;

            if (!option.SelectedSubOptions.IsNullOrEmpty())
            {
                viewModel.Messenger.Publish(new SelectedSubOptionsChangedMessage(this, option));
            }

            // Cache suboption selections
            if (viewModel.StateManager.OptionSelectionItemsCache is null)
                viewModel.StateManager.OptionSelectionItemsCache = new Dictionary<long, List<OptionSelectionItem>>();

            // Cached only when the selection names this option as its parent; a null
            // ParentOptionId never matches, so Value is read only when it is set.
            if (option.Id == optionSelection.ParentOptionId)
                viewModel.StateManager.OptionSelectionItemsCache[optionSelection.ParentOptionId.Value] = optionSelection.Options.ToList();
        }

        /// <summary>
        /// Only records the sub-options and custom fields; it neither selects the parent nor
        /// publishes a change.
        /// </summary>
        public void ToggleSubOption(IMenuOption parentOption, OptionSelection result)
        {
            _selectedSubOptionIds[parentOption.Id] = result.Options;
            _selectedSubCustomFields[parentOption.Id] = result.CustomFieldValues;
        }

        /// <summary>
        /// In a mandatory group or one with MaxSelects 1, selecting an option first deselects its
        /// siblings without validating them, so validation runs once at the end. Sibling comparison
        /// is by reference.
        /// </summary>
        private void SelectOption(IMenuOption option,
            int quantity = 1,
            bool validateIfRequired = false,
            List<OptionSelectionItem> optionSelectionItems = null,
            OptionGroupViewModelBase viewModel = null)
        {
            var group = GetOptionGroup(option);
            if (group != null && (group.Mandatory || group.MaxSelects == 1))
            {
                foreach (var groupOption in group.Options.Where(groupOption => groupOption != option))
                {
                    DeselectOption(groupOption, viewModel, false);
                }
            }

            option.IsSelected = true;
            option.Quantity = quantity;

            // SelectedSubOptions keeps the list passed in, while the per-parent dictionary
            // receives copied items.
            if (optionSelectionItems != null)
            {
                option.SelectedSubOptions = optionSelectionItems;
                _selectedSubOptionIds[option.Id] = optionSelectionItems
                    .Select(m => new OptionSelectionItem
                    {
                        Id = m.Id,
                        Quantity = m.Quantity,
                        Name = m.Name
                    }).ToList();
            }

            if (validateIfRequired && group != null && group.IsRequired())
            {
                ValidateOptions(true);
            }
        }

        /// <summary>
        /// Deselecting an unselected option does nothing, so its stored sub-options and fields stay
        /// untouched. Otherwise the option's sub-option and field entries are removed and its
        /// quantity is set to 0.
        /// </summary>
        private void DeselectOption(IMenuOption option, OptionGroupViewModelBase viewModel, bool validateIfRequired = false)
        {
            if (option.IsSelected == false)
                return;

            _selectedSubOptionIds.Remove(option.Id);
            _selectedSubCustomFields.Remove(option.Id);
            option.IsSelected = false;
            option.Quantity = 0;

            // Sub-option state is cleared and published only when the option had sub-options,
            // which also drops its entry from the view model's selection cache.
            if (!option.SelectedSubOptions.IsNullOrEmpty())
            {
                option.SelectedSubOptions = null;
                viewModel?.StateManager?.OptionSelectionItemsCache?.Remove(option.Id);
                _messenger.Publish(new SelectedSubOptionsChangedMessage(this, option));
            }

            var group = GetOptionGroup(option);
            if (validateIfRequired && group != null && group.IsRequired())
            {
                ValidateOptions(true);
            }
        }

        /// <summary>
        /// Returns null when groups are not set or no group contains the option. SingleOrDefault
        /// throws if the option sits in more than one group.
        /// </summary>
        private IMenuOptionGroup GetOptionGroup(IMenuOption option)
        {
            // Option could be already selected and then the group is still loading
            return OptionGroups?.SingleOrDefault(group => group.Options.Contains(option));
        }

        /// <summary>
        /// Removes all trailing colons, so "Sauces:" becomes "Sauces"; a null description becomes
        /// empty.
        /// </summary>
        private static string getGroupDescription(IMenuOptionGroup group)
        {
            return (group.Description ?? "").TrimEnd(':');
        }

        /// <summary>
        /// Picks the message from the limits that are set. Min 2 and max 2 give the exact-count
        /// text with the plural option word. Min 1 and max 3 give the between text. Only one limit
        /// gives the at-least or at-most text. With neither limit set, the result is null, although
        /// the rules using this helper apply only when a limit exists.
        /// </summary>
        private static string getSelectionValidationMessage(IMenuOptionGroup group)
        {
            Func<int, string> itemName = count =>
            {
                var singular = _language.GetText("OptionGroupManager_Option");
                // The localized singular word is pluralized with Humanizer for any count other
                // than 1.
                return count == 1 ? singular : singular.Pluralize();
            };

            var groupDescription = getGroupDescription(group);
            if (group.MinSelects != null && group.MaxSelects != null)
            {
                return group.MinSelects == group.MaxSelects
                    ? _language.GetText("OptionGroupManager_Validation_SelectXYForZ", group.MinSelects, itemName(group.MinSelects.Value), groupDescription)
                    : _language.GetText("OptionGroupManager_Validation_SelectBetweenXAndYForZ", group.MinSelects, group.MaxSelects, groupDescription);
            }
            else if (group.MinSelects != null)
            {
                return _language.GetText("OptionGroupManager_Validation_SelectAtLeastXYForZ", group.MinSelects, itemName(group.MinSelects.Value), groupDescription);
            }
            else if (group.MaxSelects != null)
            {
                return _language.GetText("OptionGroupManager_Validation_SelectAtMostXYForZ", group.MaxSelects, itemName(group.MaxSelects.Value), groupDescription);
            }
            else
            {
                return null;
            }
        }

        private void RaisePropertyChanged(string name) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Builds one group per lookup key, using the key as its description, in lookup order. Each
        /// group allows selection and has no basket choices or view model. The result is only
        /// returned; OptionGroups is not changed.
        /// </summary>
        public IList<IMenuOptionGroup> BuildOptionGroups(ILookup<string, IMenuOption> options)
        {
            var optionGroups = new List<IMenuOptionGroup>();

            foreach (var group in options)
            {
                var menuOptionGroup = new BindableOptionGroup(new OptionGroup { Description = group.Key }, true, null, null)
                {
                    // Options is replaced with a fresh list, so the group holds only the options
                    // from this key.
                    Options = new List<IMenuOption>()
                };

                foreach (var menuOption in group)
                {
                    menuOptionGroup.Options.Add(menuOption);
                }
                optionGroups.Add(menuOptionGroup);
            }

            return optionGroups;
        }
    }
}
