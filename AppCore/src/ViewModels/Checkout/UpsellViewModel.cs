/*
 * Shows upsell offers during checkout and adds the items the user picks to the basket. Prepare
 * stores the navigation parameters, and Initialize then turns their JSON into bindable groups and
 * marks the basket as upsold. The continue command runs ContinueCheckout with ValidateForm as its
 * validator. ContinueCheckout relies on the _selectedUpsells list that ValidateForm fills and
 * checks against each item's quantity limits. The result returned to the caller says whether any
 * upsell was added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Base;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;
using AppCore.Annotations;
using AppCore.Logging;
using AppCore.Services;

namespace AppCore.ViewModels.Checkout
{
    [BasketRequired, HideBasket]
    public class UpsellViewModel : ViewModelBase, IReturn<bool>, IMvxViewModel<UpsellViewModel.NavigationParameters>
    {
        /// <summary>
        /// Error codes attached to the localized validation failures for quantities below the
        /// minimum or above the maximum.
        /// </summary>
        public const int MinValueError = 101;
        public const int MaxValueError = 102;
        public class NavigationParameters : SubViewModelParametersBase
        {
            /// <summary>
            /// JSON-serialized list of <see cref="UpsellGroup"/>s to show.
            /// </summary>
            public string UpsellGroupsJson { get; set; }
            
            public NavigationParameters() {}

            public NavigationParameters(string upsellGroupsJson)
            {
                UpsellGroupsJson = upsellGroupsJson;
            }
        }
        
        private readonly IMvxJsonConverter _jsonConverter;

        /// <summary>
        /// Only ValidateForm assigns this, and ContinueCheckout reads it, so it stays null until
        /// validation has run.
        /// </summary>
        private IList<BindableUpsellItem> _selectedUpsells;
        private NavigationParameters _parameters;

        public UpsellViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration,
            IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine, IMvxJsonConverter jsonConverter) 
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _jsonConverter = jsonConverter;
        }

        private bool _basketUpdateInProgress;

        public bool BasketUpdateInProgress
        {
            get { return _basketUpdateInProgress; }
            set
            {
                // The indicator is switched with the same flag before the value is stored;
                // SafeOperation is handed this property as its busy flag.
                ToggleLoadingIndicator(Language.GetText("Upsell_UpdateBasket_Loading"), value);
                SetProperty(ref _basketUpdateInProgress, value);
            }
        }

        private IList<BindableUpsellGroup> _upsellGroups;

        public IList<BindableUpsellGroup> UpsellGroups
        {
            get { return _upsellGroups; }
            set
            {
                _upsellGroups = value;
                RaisePropertyChanged(() => UpsellGroups);
            }
        }

        public override Task Initialize()
        {
            // Initialize dereferences _parameters, so Prepare must have been called first.
            InitSubViewModel(_parameters);
            try {
                // This is set before the JSON is parsed, so the basket stays marked as upsold even
                // if parsing fails.
                CurrentBasket.WasUpsold = true;
                UpsellGroups =  _jsonConverter
                    .DeserializeObject<IList<UpsellGroup>>(_parameters.UpsellGroupsJson)
                    .Select(upsellGroup => new BindableUpsellGroup(upsellGroup))
                    .ToList();
                if (UpsellGroups == null) throw new Exception("Invalid upsell groups passed to UpsellViewModel");
                InitResultSuccess();
            }
            catch (Exception e)
            {
                // Any failure, such as malformed JSON, is reported through InitResultError instead
                // of escaping, and base.Initialize still runs afterwards.
                InitResultError(e);
            }
            return base.Initialize();
        }

        private ICommand _continueCheckoutCommand;

        public ICommand ContinueCheckoutCommand =>
            (_continueCheckoutCommand = _continueCheckoutCommand 
                                        ?? AsyncValidatedCommand(async (obj,  token) => { await SafeOperation(ContinueCheckout(), () => BasketUpdateInProgress); }, ValidateForm));

        private IList<BindableUpsellItem> GetSelectedUpsells()
        {
            // Flattens every group and keeps only items with a positive quantity; for example,
            // items with quantities 0, 2 and 1 yield two selected items.
            return UpsellGroups.SelectMany(upsellGroup => upsellGroup.Items).Where(item => item.Quantity > 0).ToList();
        }

        private async Task ContinueCheckout()
        {
            LogEvent("Basket", "Upsell", "", _selectedUpsells.Count());
            // Adding and revalidating happen only when something was chosen, but the basket is
            // refreshed in every case.
            if (_selectedUpsells.Any()) {
                await BasketService.AddUpsells(_selectedUpsells);
                await BasketService.ValidateBasket(true, false);
            }
            await BasketService.RefreshBasket();
            await ReturnResult(_selectedUpsells.Any());
        }

        private CommandValidationResult ValidateForm()
        {
            CurrentCommand = ContinueCheckoutCommand;
            _selectedUpsells = GetSelectedUpsells();
            // Items are checked in order and the first failure is returned, with the minimum
            // tested before the maximum. For example, Quantity 1 with MinQuantity 2 gives
            // MinValueError with 2 and the item name. A null MaxQuantity means there is no upper
            // limit.
            foreach (BindableUpsellItem bindableUpsellItem in _selectedUpsells) {
                if(bindableUpsellItem.Quantity < bindableUpsellItem.MinQuantity)
                {
                    return CommandValidationLocalizedFailure("Upsell_Validation_MinValue_Error", MinValueError, bindableUpsellItem.MinQuantity, bindableUpsellItem.Name);
                }
                if(bindableUpsellItem.MaxQuantity.HasValue && bindableUpsellItem.Quantity > bindableUpsellItem.MaxQuantity.Value)
                {
                    return CommandValidationLocalizedFailure("Upsell_Validation_MaxValue_Error", MaxValueError, bindableUpsellItem.MaxQuantity.Value, bindableUpsellItem.Name);
                }
            }
            return CommandValidationResult.Success();
        }

        public void Prepare(NavigationParameters parameter)
        {
            _parameters = parameter;
        }
    }
}
