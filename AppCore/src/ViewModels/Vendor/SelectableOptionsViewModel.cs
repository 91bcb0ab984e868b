/*
 * Shows the visible options of one option group for a vendor, lets the user pick some of them, and
 * returns the picks as an OptionSelection to the view model that opened it. Prepare stores the
 * navigation parameters, and Initialize then loads the option group and the vendor data together.
 * It rejects groups without choice quantities and builds grouped option lists. Continue validates
 * the picks and then either returns them directly or opens QuantifiableOptionsViewModel to set
 * quantities, passing that screen's result on. Cancel returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Vendor
{
    public class SelectableOptionsViewModel : OptionGroupViewModelBase,
        IReturn<OptionSelection>,
        IMvxViewModel<SelectableOptionsViewModel.NavigationParameters>
    {
        private readonly ISearchService _searchService;
        private readonly IOptionGroupManager _optionGroupManager;
        private OptionGroup _optionGroup;
        /// <summary>
        /// Set by Prepare and read throughout Initialize, so Prepare must run before Initialize.
        /// </summary>
        private NavigationParameters _parameters;
        private ICommand _continueCommand;

        public string Description => _optionGroup.Description;

        /// <summary>
        /// Visible options keyed by DisplayGroupName, filled in during Initialize.
        /// </summary>
        public ILookup<string, IMenuOption> Options { get; private set; }

        public IList<IMenuOptionGroup> SelectableOptionGroups { get; private set; }

        public class NavigationParameters: SubViewModelParametersBase
        {
            public long OptionId { get; set; }
            public long VendorId { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(long optionId, long vendorId)
            {
                OptionId = optionId;
                VendorId = vendorId;
            }
        }

        public SelectableOptionsViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            ISearchService searchService,
            IAppConfiguration configuration,
            IUserService userService,
            IOptionGroupManager optionGroupManager,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine)
        : base(messenger, basketService, configuration, userService, searchService, logger, analyticsEngine, optionGroupManager)
        {
            _searchService = searchService;
            _optionGroupManager = optionGroupManager;
        }

        /// <summary>
        /// Built once and cached in _continueCommand, with Validate as its validation step.
        /// </summary>
        public override ICommand ContinueCommand => _continueCommand ?? (_continueCommand = AsyncValidatedCommand(
            async (obj, token) =>
            {
                OptionSelection results = GetSelectedOptions();

                // A fixed total applies only when exactly one option is picked and the group's
                // maximum and minimum aggregate quantities are set and equal. For example, with
                // min = max = 3 and one pick, that option gets quantity 3 and no quantity screen
                // is shown.
                bool isMaxQuantityAndSelectionEqual = results.Options.Count == 1 &&
                                                     _optionGroup.MaxAggregateQuantity != null &&
                                                     _optionGroup.MaxAggregateQuantity == _optionGroup.MinAggregateQuantity;

                if (isMaxQuantityAndSelectionEqual)
                {
                    results.Options[0].Quantity = _optionGroup.MaxAggregateQuantity.Value;
                    await ReturnResult(results);

                    PublishCommandFinishedMessage();
                }
                // In the special case that no options could be selected and the minimum is zero, 
                // an empty result is returned.
                else if (results.Options.Count == 0 && _optionGroup.MinSelects == 0)
                {
                    await ReturnResult(results);
                    PublishCommandFinishedMessage();
                }
                else
                {
                    // Any other selection opens the quantity screen with the group id, the vendor
                    // id and the picked option ids. A null result from it returns nothing from
                    // here, but the finished message is published either way.
                    await
                        this.ShowSubViewModel<QuantifiableOptionsViewModel, OptionSelection, QuantifiableOptionsViewModel.NavigationParameters>(
                            new QuantifiableOptionsViewModel.NavigationParameters(
                                _optionGroup.Id,
                                VendorId,
                                results.Options.Select(o => o.Id)),
                            async result =>
                            {
                                if (result != null)
                                    await this.ReturnResult(result);
                                PublishCommandFinishedMessage();
                            });
                }
            },
            Validate));


        /// <summary>
        /// Cancelling returns null as the result instead of an OptionSelection.
        /// </summary>
        public override ICommand CancelCommand =>
            new MvxAsyncCommand(() => ReturnResult(null));


        public override async Task Initialize()
        {
            InitSubViewModel(_parameters);

            await SafeOperation(
                Task.Run(async () =>
                {
                    // The group fetch starts before VendorId is set and runs alongside the vendor
                    // initialization. Reading Result afterwards does not block, because WhenAll
                    // has already awaited the task.
                    Task<OptionGroup> optionGroupTask = _searchService.GetOptionGroup(_parameters.OptionId, CurrentBasket?.Id);
                    VendorId = _parameters.VendorId;
                    await Task.WhenAll(Initialize(_parameters.VendorId), optionGroupTask);
                    _optionGroup = optionGroupTask.Result;

                    // This exception stops the loading delegate before any lists are built;
                    // SafeOperation receives InitResultError as its errorHandler for such
                    // failures.
                    if (!_optionGroup.SupportsChoiceQuantities)
                        throw new Exception("Attempted to load SelectableOptionsViewModel but Option Group does not support choice quantities. VendorProductOptionGroupId: " + _parameters.OptionId);

                    await SetOptionGroups(new List<OptionGroup> { _optionGroup });
                    // Single() relies on the one-element list just passed to SetOptionGroups and
                    // throws if OptionGroups holds any other number of groups. Hidden options are
                    // dropped before grouping.
                    Options = OptionGroups.Single().Options.Where(o => o.IsVisible).GroupWithEmptyKeysFirst(o => o.DisplayGroupName);
                    SelectableOptionGroups = _optionGroupManager.BuildOptionGroups(Options);
                }),
                errorHandler: InitResultError,
                onSuccess: InitResultSuccess);


           // Base initialization runs only after the awaited load operation has completed.
           await base.Initialize();
        }

        private CommandValidationResult Validate()
        {
            // Records ContinueCommand as the current command before any check runs.
            CurrentCommand = ContinueCommand;

            OptionSelection selectedOptions = GetSelectedOptions();

            // Target minimum (of min_selects required to hit the target_min_cost) would be
            // the number of options user actually selected, times the number of selections
            // per option, if any
            var targetSelects =
                    _optionGroup.MaxChoiceQuantity != null
                    ? selectedOptions.Options.Count*
                      _optionGroup.MaxChoiceQuantity
                    : null;

            // Nullable comparison: if MaxChoiceQuantity or MinAggregateQuantity is null, the
            // comparison is false and this check is skipped. For example, 2 picks with
            // MaxChoiceQuantity 2 give 4, which fails against a MinAggregateQuantity of 5.
            if (targetSelects < _optionGroup.MinAggregateQuantity)
                return CommandValidationLocalizedFailure(
                    "SelectableOptions_Validation_SelectMoreOptions",
                    OptionGroupManager.OptionGroupError);

            // Once the aggregate check passes, the result comes from the inherited selection
            // rules.
            return ValidateSelections();
        }

        public void Prepare(NavigationParameters parameter)
            => _parameters = parameter;
    }
}
