/*
 * Lets the user split a required total quantity among pre-selected menu options of one option
 * group, then returns the chosen quantities. Prepare stores the navigation parameters, and
 * Initialize uses them on a background task: it parses the selected IDs, loads the group and
 * disclaimers, derives the quantity limits and wraps each matching option in a RangedQuantifiable.
 * InitResultSuccess then sets starting quantities and subscribes to changes so Caption stays
 * current. SliderDraggedCommand clamps each drag, and FinishCommand validates the totals before
 * returning an OptionSelection. Any failed load step sets _badLoadingState, which
 * InitResultSuccess checks before touching the options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using MibeRex.Entities;

namespace AppCore.ViewModels.Vendor
{
    public class QuantifiableOptionsViewModel :
        ViewModelBase,
        IReturn<OptionSelection>,
        IMvxViewModel<QuantifiableOptionsViewModel.NavigationParameters>
    {
        /// <summary>
        /// Codes passed to CommandValidationLocalizedFailure by Validate, one for each kind of
        /// failed check.
        /// </summary>
        public const int TotalQuantityError = 101;
        public const int MinimumQuantityError = 102;
        public const int MaximumQuantityError = 103;

        private const int Zero = 0;
        private const int One = 1;

        private readonly ISearchService _searchService;
        private readonly IOptionGroupManager _optionGroupManager;

        /// <summary>
        /// Set during Initialize and at least one afterwards, because values of zero or below are
        /// replaced by one.
        /// </summary>
        private int _choiceQuantityIncrement;
        private int _minimumQuantity;
        private int _maximumQuantity;
        private int _minimumChoiceQuantity;
        private int _maximumChoiceQuantity;

        private IReadOnlyList<RangedQuantifiable<IMenuOption>> _options;
        private NavigationParameters _parameters;
        private IReadOnlyList<MenuItemLabelDisclaimer> _disclaimers;
        private ICommand _finishCommand;

        /// <summary>
        /// Total quantity across all loaded options; it needs _options, which is only assigned near
        /// the end of Initialize.
        /// </summary>
        private int Sum => _options.Sum(bo => bo.Quantifiable.Quantity);

        /// <summary>
        /// Written by the background work in Initialize and read by InitResultSuccess to skip
        /// quantity setup after a failed load.
        /// </summary>
        private bool _badLoadingState = false;
        /// <summary>
        /// Every parsed ID, including IDs that turn out not to be in the option group;
        /// FinishCommand still returns those.
        /// </summary>
        private List<long> _selectedIds = new List<long>();

        public QuantifiableOptionsViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            ISearchService searchService,
            Configuration.IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IOptionGroupManager optionGroupManager)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _searchService = searchService;
            _optionGroupManager = optionGroupManager;
        }

        public ILookup<string, RangedQuantifiable<IMenuOption>> GroupedOptions { get; private set; }

        public IReadOnlyList<MenuItemLabelDisclaimer> Disclaimers
        {
            get => _disclaimers;
            private set
            {
                _disclaimers = value;
                RaisePropertyChanged(() => Disclaimers);
                RaisePropertyChanged(() => HasDisclaimers);
            }
        }

        public bool HasDisclaimers => !Disclaimers.IsNullOrEmpty();

        /// <summary>
        /// Shows the current total against the aggregate maximum, e.g. "6/10"; OnQuantityChanged
        /// refreshes it.
        /// </summary>
        public string Caption => Sum + "/" + _maximumQuantity;

        public ICommand SliderDraggedCommand
        {
            get
            {
                // A new command is built on every get, unlike the cached FinishCommand.
                return new MvxCommand<IMenuOption>(option =>
                {
                    // Below the per-choice minimum, the option snaps back to the minimum and
                    // returns early, so the aggregate check is skipped for this drag.
                    if (option.Quantity < _minimumChoiceQuantity)
                    {
                        option.Quantity = _minimumChoiceQuantity;
                        AccessibilityManager.Announcement(
                            string.Format(
                                Language.GetText(
                                    "QuantifiableOptions_MinimumReached_Announcement"),
                                _minimumChoiceQuantity),
                            100);
                        return;
                    }

                    // Gives the dragged option whatever the others leave, e.g. maximum 10 with
                    // others totalling 7 and this option dragged to 5: the sum of 12 is over 10,
                    // so it is set to 3.
                    if (Sum > _maximumQuantity)
                    {
                        var otherOptionsQuantity = _options.Where(o => !o.Quantifiable.Id.Equals(option.Id))
                            .Sum(o => o.Quantifiable.Quantity);
                        option.Quantity = _maximumQuantity - otherOptionsQuantity;

                        AccessibilityManager.Announcement(
                            string.Format(
                                Language.GetText(
                                    "QuantifiableOptions_MaximumReached_Announcement"),
                                option.Quantity),
                            100);
                    }
                });
            }
        }

        public override async Task Initialize()
        {
            InitSubViewModel(_parameters);

            await SafeOperation(
                Task.Run(async () =>
                {
                    // A missing ID string is logged and marks the load as bad, leaving _options
                    // unset.
                    if (_parameters.SelectedIds.IsNullOrEmpty())
                    {
                        Logger.Error(new ArgumentException("No selected IDs"));
                        _badLoadingState = true;
                        return;
                    }

                    // Empty entries are dropped, so "4,,7" yields "4" and "7".
                    var selectedIds = _parameters.SelectedIds.Split(new[] {","},
                        System.StringSplitOptions.RemoveEmptyEntries);

                    if (selectedIds.IsNullOrEmpty())
                    {
                        Logger.Error(new ArgumentException("Selected IDs empty after split"));
                        _badLoadingState = true;
                        return;
                    }

                    foreach (var selectedId in selectedIds)
                    {
                        // One unparseable entry aborts the whole load, even if earlier IDs were
                        // already added.
                        if (long.TryParse(selectedId, out var optionId))
                        {
                            _selectedIds.Add(optionId);
                        }
                        else
                        {
                            Logger.Error(new ArgumentException($"Could not parse selected option ID: {selectedId}"));
                            _badLoadingState = true;
                            return;
                        }
                    }

                    // With no current basket, a null basket ID is passed.
                    var optionGroup =
                        await _searchService.GetOptionGroup(_parameters.OptionGroupId, CurrentBasket?.Id);

                    var disclaimers = await _searchService.GetMenuItemLabelDisclaimers(_parameters.VendorId);
                    // Entries with no Disclaimer are dropped; a null result stays null, which
                    // HasDisclaimers treats as empty.
                    Disclaimers = disclaimers?.Where(d => d.Disclaimer != null).ToList();

                    if (!optionGroup.SupportsChoiceQuantities)
                    {
                        Logger.Error(
                            new Exception(
                                Language.GetText(
                                    "QuantifiableOptions_ErrorMessage_ChoiceQuantities") +
                                _parameters.OptionGroupId));
                        _badLoadingState = true;
                        return;
                    }

                    // Rejects a null or non-positive aggregate maximum, which makes the later
                    // .Value read safe from null.
                    if (!(optionGroup.MaxAggregateQuantity > Zero))
                    {
                        Logger.Error(
                            new Exception(
                                Language.GetText(
                                    "QuantifiableOptions_ErrorMessage_MaxAgrigateQuantity") +
                                _parameters.OptionGroupId));
                        _badLoadingState = true;
                        return;
                    }

                    // There's only a single group here, so hacking it with the option group manager is a little hacky
                    await _optionGroupManager.SetOptionGroups(new List<OptionGroup> {optionGroup}, null);
                    // The manager has just been given a single group, so the first entry is the
                    // menu form of that group.
                    var menuOptionGroup = _optionGroupManager.OptionGroups.First();
                    // Selected IDs missing from the group are left out here and returned with
                    // quantity one by FinishCommand.
                    var optionArray =
                        menuOptionGroup.Options.Where(option => _selectedIds.Contains(option.Id)).ToArray();

                    _choiceQuantityIncrement = optionGroup.ChoiceQuantityIncrement <= Zero
                        ? One
                        : optionGroup.ChoiceQuantityIncrement;

                    // When the group leaves these minimums unset, they default to one increment.
                    _minimumQuantity = optionGroup.MinAggregateQuantity ?? _choiceQuantityIncrement;
                    _minimumChoiceQuantity = optionGroup.MinChoiceQuantity ?? _choiceQuantityIncrement;
                    _maximumQuantity = optionGroup.MaxAggregateQuantity.Value;

                    // Caps each choice so the others can still get one increment each, e.g. 3
                    // options, increment 2 and maximum 10: others need 4, so a choice may reach 6;
                    // a MaxChoiceQuantity of 8, or none (falling back to 10), becomes 6.
                    var minimumOtherOptionsQuantity = (optionArray.Length - 1) *
                                                      _choiceQuantityIncrement;
                    var maxAllowableChoiceQuantity = _maximumQuantity - minimumOtherOptionsQuantity;
                    var choiceQuantity = optionGroup.MaxChoiceQuantity ?? _maximumQuantity;


                    _maximumChoiceQuantity = choiceQuantity > maxAllowableChoiceQuantity
                        ? maxAllowableChoiceQuantity
                        : choiceQuantity;

                    // Every option gets the same per-choice maximum and increment.
                    _options = optionArray
                        .Select(option =>
                            new RangedQuantifiable<IMenuOption>(option, _maximumChoiceQuantity,
                                _choiceQuantityIncrement))
                        .ToList();

                    // Options are grouped by DisplayGroupName for display.
                    GroupedOptions = _options.GroupWithEmptyKeysFirst(
                        o => o.Quantifiable.DisplayGroupName);
                }),
                null,
                false,
                InitResultError,
                InitResultSuccess);

            // We must initialize after we finish processing to present the right UI
            await base.Initialize();
        }

        /// <summary>
        /// Runs as the success callback of the SafeOperation in Initialize; after a bad load it
        /// ends loading with no message and sets no quantities.
        /// </summary>
        protected override OperationResult InitResultSuccess()
        {
            if (_badLoadingState)
            {
                FinishedLoading(false);
                return OperationResult.NoMessage();
            }

            // When the aggregate minimum exceeds all options at their per-choice minimum, each
            // option simply starts at that per-choice minimum.
            if (_minimumQuantity > _options.Count * _minimumChoiceQuantity)
            {
                foreach (var option in _options)
                {
                    // Subscribing before the assignment below lets that assignment reach
                    // OnQuantityChanged and refresh Caption.
                    option.Quantifiable.WeakSubscribe(() => option.Quantifiable.Quantity,
                        OnQuantityChanged);

                    option.Quantifiable.Quantity = _minimumChoiceQuantity;
                }
            }
            else
            {
                // Splits the maximum evenly in whole increments and hands out the rest, e.g.
                // maximum 10, 3 options, increment 2: 10/3 is 3, rounded down to 2, leaving 10 - 6
                // = 4.
                var choiceQuantity = _maximumQuantity / _options.Count;
                var quantity = choiceQuantity - choiceQuantity % _choiceQuantityIncrement;
                var remainder = _maximumQuantity - quantity * _options.Count;

                foreach (var option in _options)
                {
                    option.Quantifiable.WeakSubscribe(() => option.Quantifiable.Quantity,
                        OnQuantityChanged);

                    // The even share is capped at the per-choice maximum.
                    option.Quantifiable.Quantity = quantity > _maximumChoiceQuantity
                        ? _maximumChoiceQuantity
                        : quantity;

                    // Each option takes at most one extra increment, in list order; continuing the
                    // example the options end at 4, 4 and 2, and any remainder left over stays
                    // unassigned.
                    if (remainder >= _choiceQuantityIncrement &&
                        option.Quantifiable.Quantity + _choiceQuantityIncrement <= _maximumChoiceQuantity)
                    {
                        option.Quantifiable.Quantity += _choiceQuantityIncrement;
                        remainder -= _choiceQuantityIncrement;
                    }
                }
            }

            return base.InitResultSuccess();
        }

        public ICommand FinishCommand
        {
            get
            {
                // Built once and cached, so Validate can assign this same instance to
                // CurrentCommand.
                return _finishCommand ?? (_finishCommand = new MvxAsyncCommand(async () =>
                {
                    var validationResult = Validate();

                    if (validationResult.IsValid)
                    {
                        // Loaded options are returned with their chosen quantities.
                        var selected = _options.Select(option => new OptionSelectionItem
                        {
                            Id = option.Quantifiable.Id, Quantity = option.Quantifiable.Quantity
                        }).ToList();

                        // Selected IDs that did not match an option in the group are added with a
                        // quantity of one.
                        selected.AddRange(_selectedIds.Except(_options.Select(option => option.Quantifiable.Id))
                            .Select(id => new OptionSelectionItem
                            {
                                Id = id, Quantity = One
                            }));

                        await ReturnResult(new OptionSelection {Options = selected});
                    }
                    else
                    {
                        // The failure payload from Validate, including its error code, goes to
                        // ReportInfo instead of returning a result.
                        ReportInfo(validationResult.ErrorPayload);
                    }
                }));
            }
        }

        /// <summary>
        /// Returning null is how cancellation is reported to the caller.
        /// </summary>
        public override ICommand CancelCommand => new MvxAsyncCommand(() => ReturnResult(null));

        private void OnQuantityChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            RaisePropertyChanged(() => Caption);
        }

        /// <summary>
        /// Checks run in order (total range, per-choice minimum, per-choice maximum), and only the
        /// first failure is returned.
        /// </summary>
        private CommandValidationResult Validate()
        {
            CurrentCommand = FinishCommand;
            var sum = Sum;

            if (sum < _minimumQuantity ||
                sum > _maximumQuantity)
            {
                // When the minimum equals the maximum, the single-total message is used instead of
                // the range message.
                return _minimumQuantity == _maximumQuantity
                    ? CommandValidationLocalizedFailure("QuantifiableOptions_Validation_ErrorMessage_TotalQuantity",
                        TotalQuantityError, _minimumQuantity, _maximumQuantity)
                    : CommandValidationLocalizedFailure(
                        "QuantifiableOptions_Validation_ErrorMessage_TotalQuantity_Range",
                        TotalQuantityError, _minimumQuantity, _maximumQuantity);
            }

            if (_options.Any(o => o.Quantifiable.Quantity < _minimumChoiceQuantity))
            {
                return CommandValidationLocalizedFailure("QuantifiableOptions_Validation_ErrorMessage_Minimum",
                    MinimumQuantityError, _minimumChoiceQuantity);
            }

            if (_options.Any(o => o.Quantifiable.Quantity > _maximumChoiceQuantity))
            {
                return CommandValidationLocalizedFailure("QuantifiableOptions_Validation_ErrorMessage_Maximum",
                    MaximumQuantityError, _maximumChoiceQuantity);
            }

            return CommandValidationResult.Success();
        }

        /// <summary>
        /// Must run before Initialize, which reads _parameters without a null check.
        /// </summary>
        public void Prepare(NavigationParameters parameter)
        {
            _parameters = parameter;
        }

        /// <summary>
        /// Carries the group, the vendor and the selected option IDs, with the IDs kept as one
        /// comma-separated string.
        /// </summary>
        public class NavigationParameters : SubViewModelParametersBase
        {
            public long OptionGroupId { get; set; }
            public long VendorId { get; set; }
            public string SelectedIds { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(long optionGroupId, long vendorId, IEnumerable<long> selectedOptionIds)
            {
                OptionGroupId = optionGroupId;
                VendorId = vendorId;
                // For example IDs 4 and 7 become "4,7", which Initialize splits and parses back.
                SelectedIds = string.Join(",", selectedOptionIds);
            }
        }
    }
}
