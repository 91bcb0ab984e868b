/*
 * Presents up to three options that exclude each other as one inline option, which binding code
 * can treat like any single IMenuOption. Options are appended with AddOption. While the inline is
 * unselected, its displayed properties mirror the first option; once it is selected, they mirror
 * the option chosen by InlineSelection. Selecting the inline, or running InlineSelectionCommand,
 * toggles the chosen option on through the option group manager and toggles every other selected
 * sibling off. It then raises change notifications for all the mirrored properties again.
 * SelectedOptions packs the chosen option into a one-item selection under this inline's Id.
 */
using System.Threading.Tasks;
using AppCore;
using AppCore.Configuration;
using System;
using System.Collections.Generic;
using AppCore.ViewModels.Adapters;
using MvvmCross.ViewModels;
using AppCore.Services;
using MvvmCross.Commands;
using AppCore.Extensions;
using System.Linq;
using MibeRex.Entities;
using MibeRex;
using AppCore.Data.Entities;

public class BindableOptionFlatInline : MvxNotifyPropertyChanged, IMenuOptionInline
{
    private IOptionGroupManager _optionGroupManager;
    private IThreadService _threadService;
    private OptionGroupViewModelBase _viewModel;

    /// <summary>
    /// Three is the most options the slots can address, and HasThirdOption is true only when
    /// exactly this many options have been added.
    /// </summary>
    private const int MaxInlineOptions = 3;

    private long _id;
    private string _displayGroupOptionName;
    private int _quantity;
    private bool _isSingleSelection;
    private bool _isSelected;
    private IList<OptionSelectionItem> _selectedSubOptions;
    private InlineOptionSelection _inlineSelection;

    public BindableOptionFlatInline(string displayGroupOptionName, bool isSingleSelection, IOptionGroupManager optionGroupManager,
            OptionGroupViewModelBase viewModel, IThreadService threadService)
    {
        _optionGroupManager = optionGroupManager;
        _viewModel = viewModel;
        Options = new List<IMenuOption>();
        // The Id starts at long.MinValue so that AddOption can offset it by the first option's Id.
        // For a first option with Id 5, the inline's Id becomes long.MinValue + 5.
        _id = long.MinValue;

        _displayGroupOptionName = displayGroupOptionName;
        _isSingleSelection = isSingleSelection;
        _threadService = threadService;
    }

    /// <summary>
    /// Only the first option added changes the Id; later options leave it as it is. HasThirdOption
    /// is raised again because the count may have just reached three.
    /// </summary>
    public void AddOption(IMenuOption option)
    {
        if (Options.IsNullOrEmpty())
            _id += option.Id;

        Options.Add(option);
        RaisePropertyChanged(() => HasThirdOption);
    }

    public IList<IMenuOption> Options { get; set; }

    public long Id => _id;

    /// <summary>
    /// This property and the others built the same way report the first option's value while
    /// unselected, and the value of the option chosen by InlineSelection once selected.
    /// </summary>
    public decimal Cost => !IsSelected
            ? InlineFirstOption.Cost
            : _selectedInline.Cost;

    public bool Children => true;

    public bool IsDefault => false;

    public string Name => string.Empty;

    public NavigationStyle NavigationStyle => NavigationStyle.Inline;

    public string DisplayGroupOptionName => _displayGroupOptionName;

    public string DisplayGroupName => string.Empty;

    public IEnumerable<Image> Images => !IsSelected
            ? InlineFirstOption.Images
            : _selectedInline.Images;

    public IList<MenuItemLabel> MenuItemLabels => !IsSelected
            ? InlineFirstOption.MenuItemLabels
            : _selectedInline.MenuItemLabels;

    public MenuItemLabel SodiumMenuItemLabel => !IsSelected
            ? InlineFirstOption.SodiumMenuItemLabel
            : _selectedInline.SodiumMenuItemLabel;

    public int? BaseCalories => !IsSelected
                ? InlineFirstOption.BaseCalories
                : _selectedInline.BaseCalories;

    public int? MaxCalories => !IsSelected
                ? InlineFirstOption.MaxCalories
                : _selectedInline.MaxCalories;

    public string CaloriesSeparator => !IsSelected
                ? InlineFirstOption.CaloriesSeparator
                : _selectedInline.CaloriesSeparator;

    public bool AdjustsParentCalories => !IsSelected
                ? InlineFirstOption.AdjustsParentCalories
                : _selectedInline.AdjustsParentCalories;

    public bool AdjustsParentPrice => !IsSelected
                ? InlineFirstOption.AdjustsParentPrice
                : _selectedInline.AdjustsParentPrice;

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

    public bool IsSingleSelection => _isSingleSelection;

    public bool HideCost => !IsSelected
            ? InlineFirstOption.HideCost
            : _selectedInline.HideCost;

    public bool IsSelected
    {
        get => _isSelected;
        // The work on the main thread is queued, not awaited, so the notifications raised below
        // still reflect the previous option state. When selecting, HandleInlineSelection raises
        // them again after its toggles finish; deselecting does not.
        set
        {
            _isSelected = value;
            if (_isSelected)
                _threadService.BeginInvokeOnMainThread(async () => await PreSelectDefault());
            else
                _threadService.BeginInvokeOnMainThread(async () => await DeselectInlineOption());

            RaisePropertyChanged(() => IsSelected);
            RaiseSelectionChangedEvents();
        }
    }

    public bool IsEditable => false;

    public bool IsVisible => true;

    /// <summary>
    /// This is true when any added option supports choice quantities, and false when the list is
    /// empty.
    /// </summary>
    public bool OptionGroupSupportsChoiceQuantities => Options.Any(o => o.OptionGroupSupportsChoiceQuantities);

    public string CostOverrideLabel => !IsSelected
            ? InlineFirstOption.CostOverrideLabel
            : _selectedInline.CostOverrideLabel;

    public MetadataCollection Metadata => !IsSelected
            ? InlineFirstOption.Metadata
            : _selectedInline.Metadata;

    public IList<BindableOptionCustomField> Fields => !IsSelected
            ? InlineFirstOption.Fields
            : _selectedInline.Fields;

    public IList<OptionSelectionItem> SelectedSubOptions
    {
        get { return _selectedSubOptions; }
        set
        {
            _selectedSubOptions = value;
            RaisePropertyChanged(() => SelectedSubOptions);
        }
    }

    /// <summary>
    /// Maps InlineSelection to a slot, and any value not listed falls back to the first option. A
    /// slot beyond the added options gives null.
    /// </summary>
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

    public IMenuOption InlineFirstOption => Options?.ElementAtOrDefault(0);

    public IMenuOption InlineSecondOption => Options?.ElementAtOrDefault(1);

    public IMenuOption InlineThirdOption => Options?.ElementAtOrDefault(2);

    /// <summary>
    /// Options?.Count is null when Options is null, and null compares unequal to three, so the
    /// result is false.
    /// </summary>
    public bool HasThirdOption => Options?.Count == MaxInlineOptions;

    public InlineOptionSelection InlineSelection
    {
        get => _inlineSelection;
        set
        {
            _inlineSelection = value;
            RaisePropertyChanged(() => InlineSelection);
        }
    }

    /// <summary>
    /// Each read builds a new command bound to HandleInlineSelection.
    /// </summary>
    public IMvxAsyncCommand<object> InlineSelectionCommand => new MvxAsyncCommand<object>(HandleInlineSelection);

    /// <summary>
    /// A new selection is built on each read from the option currently mirrored, with
    /// ParentOptionId set to this inline's derived Id.
    /// </summary>
    public OptionSelection SelectedOptions =>
        new OptionSelection
        {
            Options = new List<OptionSelectionItem>
                {
                    new OptionSelectionItem
                    {
                        Id = _selectedInline.Id,
                        Name = GetOptionSelectionItemName(),
                        Quantity = _selectedInline.Quantity
                    }
                },
            ParentOptionId = _id
        };

    /// <summary>
    /// The combined name is used only when both parts are non-empty: for the parts Large and Fries
    /// the result is "Large - Fries". Otherwise the option's plain Name is used.
    /// </summary>
    private string GetOptionSelectionItemName()
    {
        if (string.IsNullOrEmpty(_selectedInline.DisplayGroupOptionName) || string.IsNullOrEmpty(_selectedInline.DisplayGroupName))
            return _selectedInline.Name;

        return $"{_selectedInline.DisplayGroupOptionName} - {_selectedInline.DisplayGroupName}";
    }

    public IList<IMenuOption> InlineOptions => Options;

    /// <summary>
    /// Accepts either a boxed InlineOptionSelection or any value whose string form parses to one,
    /// with First passed as the fallback. The chosen option is toggled on first, and only then are
    /// the other selected slots toggled off, each through the manager. The third slot is checked
    /// only when three options exist. InlineSelection changes only if the chosen option was not
    /// already selected.
    /// </summary>
    private async Task HandleInlineSelection(object selection)
    {
        var selectedOption = selection as InlineOptionSelection? ?? selection.ToString().ToEnum(InlineOptionSelection.First);

        switch (selectedOption)
        {
            case InlineOptionSelection.First:
                if (!InlineFirstOption.IsSelected)
                    await ToggleOption(InlineFirstOption, InlineOptionSelection.First);

                if (InlineSecondOption.IsSelected)
                    await _optionGroupManager.ToggleOption(InlineSecondOption, _viewModel);

                if (HasThirdOption && InlineThirdOption.IsSelected)
                    await _optionGroupManager.ToggleOption(InlineThirdOption, _viewModel);

                break;

            case InlineOptionSelection.Second:
                if (!InlineSecondOption.IsSelected)
                    await ToggleOption(InlineSecondOption, InlineOptionSelection.Second);

                if (InlineFirstOption.IsSelected)
                    await _optionGroupManager.ToggleOption(InlineFirstOption, _viewModel);

                if (HasThirdOption && InlineThirdOption.IsSelected)
                    await _optionGroupManager.ToggleOption(InlineThirdOption, _viewModel);

                break;

            case InlineOptionSelection.Third:
                if (!InlineThirdOption.IsSelected)
                    await ToggleOption(InlineThirdOption, InlineOptionSelection.Third);

                if (InlineFirstOption.IsSelected)
                    await _optionGroupManager.ToggleOption(InlineFirstOption, _viewModel);

                if (InlineSecondOption.IsSelected)
                    await _optionGroupManager.ToggleOption(InlineSecondOption, _viewModel);

                break;
        }

        RaiseSelectionChangedEvents();
    }

    /// <summary>
    /// Notifies every property that mirrors the selected option, so that bindings read them again
    /// after the selection moves.
    /// </summary>
    private void RaiseSelectionChangedEvents()
    {
        RaisePropertyChanged(() => Images);
        RaisePropertyChanged(() => MenuItemLabels);
        RaisePropertyChanged(() => SodiumMenuItemLabel);

        RaisePropertyChanged(() => BaseCalories);
        RaisePropertyChanged(() => MaxCalories);
        RaisePropertyChanged(() => CaloriesSeparator);
        RaisePropertyChanged(() => AdjustsParentCalories);
        RaisePropertyChanged(() => AdjustsParentPrice);

        RaisePropertyChanged(() => Cost);
        RaisePropertyChanged(() => Images);
        RaisePropertyChanged(() => MenuItemLabels);
        RaisePropertyChanged(() => SodiumMenuItemLabel);
        RaisePropertyChanged(() => HideCost);

        RaisePropertyChanged(() => CostOverrideLabel);

        RaisePropertyChanged(() => Metadata);
        RaisePropertyChanged(() => Fields);
    }

    /// <summary>
    /// InlineSelection is set only after the manager call completes, so the mirrored properties
    /// switch once the option's own state has changed.
    /// </summary>
    private async Task ToggleOption(IMenuOption option, InlineOptionSelection selection)
    {
        await _optionGroupManager.ToggleOption(option, _viewModel);
        InlineSelection = selection;
    }

    /// <summary>
    /// Defaults are checked in order: the second slot, then the third, and the first slot is used
    /// when neither of those is marked default, whether or not the first is. Unlike SelectDefault,
    /// this toggles options through the manager.
    /// </summary>
    private Task PreSelectDefault()
    {
        if (InlineSecondOption != null && InlineSecondOption.IsDefault)
        {
            return HandleInlineSelection(InlineOptionSelection.Second);
        }
        else if (HasThirdOption && InlineThirdOption != null && InlineThirdOption.IsDefault)
        {
            return HandleInlineSelection(InlineOptionSelection.Third);
        }

        return HandleInlineSelection(InlineOptionSelection.First);
    }

    /// <summary>
    /// Turns off the option that InlineSelection points at, if the manager still has it selected.
    /// InlineSelection itself is left unchanged.
    /// </summary>
    private Task DeselectInlineOption()
    {
        if (_selectedInline.IsSelected)
            return _optionGroupManager.ToggleOption(_selectedInline, _viewModel);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Uses the same default order as PreSelectDefault, but only moves InlineSelection. It toggles
    /// no option and raises none of the mirrored-property notifications.
    /// </summary>
    public Task SelectDefault()
    {
        if (InlineSecondOption != null && InlineSecondOption.IsDefault)
        {
            InlineSelection = InlineOptionSelection.Second;
        }
        else if (HasThirdOption && InlineThirdOption != null && InlineThirdOption.IsDefault)
        {
            InlineSelection = InlineOptionSelection.Third;
        }
        else
            InlineSelection = InlineOptionSelection.First;

        return Task.CompletedTask;
    }
}
