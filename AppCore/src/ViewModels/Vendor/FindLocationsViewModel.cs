/*
 * Lists restaurants for the current handoff selection and routes the user once one is picked.
 * Prepare stores the navigation parameters; Initialize copies the destination and, for menu
 * navigations, the order mode and source flag. Restaurants are narrowed to those supporting the
 * current delivery and time modes. A pick is checked for delivery mode support, availability at
 * the wanted time and, in multi-delivery modes, address coverage, with a dialog on failure. An
 * accepted pick closes a basket from another vendor, then opens the vendor menu, the external
 * product scanner, the vendor info popup or the vendor's offer list.
 */
using Microsoft.AppCenter.Analytics;
using MvvmCross.Plugin.Messenger;
using System.Collections.Generic;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.User;
using MibeRex.Entities;

namespace AppCore.ViewModels.Vendor
{
    public class FindLocationsViewModel
        : FindLocationsViewModelBase, IMvxViewModel<FindLocationsViewModel.NavigationParameters>
    {
        #region Enums

        /// <summary>
        /// Chooses where a selected restaurant leads: its menu flow or its offer list.
        /// </summary>
        public enum SelectedDestination
        {
            Menu,
            Offers
        }

        #endregion

        #region Motives

        /// <summary>
        /// Offer navigations set only Destination. OrderMode and FiredFromLocationsMenu are read
        /// only when Destination is Menu.
        /// </summary>
        public class NavigationParameters
        {
            public string OrderMode { get; set; } //This a serializable version of an MibeRex.Entities.OrderMode

            public bool FiredFromLocationsMenu { get; set; }

            public SelectedDestination Destination { get; set; }

            /// <summary>
            /// Only have default constructor for MvvmCross ViewModels
            /// </summary>
            public NavigationParameters()
            {
            }

            /// <summary>
            /// Create a motive for a menu navigation
            /// </summary>
            /// <param name="mode"></param>
            /// <param name="firedFromLocationsMenu"></param>
            /// <returns></returns>
            public static NavigationParameters CreateMenuNavigation(OrderMode mode, bool firedFromLocationsMenu = false)
            {
                // The OrderMode is converted to its string form here and converted back in
                // Initialize.
                return new NavigationParameters
                {
                    OrderMode = (string)mode,
                    FiredFromLocationsMenu = firedFromLocationsMenu,
                    Destination = SelectedDestination.Menu
                };
            }

            /// <summary>
            /// Create a motive for an offer navigation
            /// </summary>
            /// <returns></returns>
            public static NavigationParameters CreateOffersNavigation()
            {
                return new NavigationParameters
                {
                    Destination = SelectedDestination.Offers
                };
            }
        }

        /// <summary>
        /// Kept for offer navigations, where Initialize leaves the order mode untouched. Only
        /// "orderahead" leads to the vendor menu.
        /// </summary>
        OrderMode _orderMode = (OrderMode)"orderahead";
        NavigationParameters _parameters;
        bool _firedFromLocationsMenu;
        SelectedDestination _destination;
        ISearchService _searchService;


        /// <summary>
        /// In a multi-delivery mode the search box is hidden, and SearchByCachedAddress below
        /// returns the same value.
        /// </summary>
        public override bool HideSearch => StateManager.CurrentHandoffSelection.DeliveryMode.InMultiDelivery();

        public override bool SearchByCachedAddress => HideSearch;

        #endregion

        #region Constructors

        public FindLocationsViewModel(IMvxMessenger messenger,
                                      IBasketService basketService,
                                      ISearchService searchService,
                                      IAppConfiguration configuration,
                                      IUserService userService,
                                      ILocationService locationService,
                                      ILogger logger,
                                      IAnalyticsDispatcher analyticsEngine,
                                      IGeocoder geocoder)
            : base(messenger, 
                   basketService, 
                   searchService, 
                   configuration, 
                   userService, 
                   locationService, 
                   logger, 
                   analyticsEngine, 
                   geocoder)
        {
            // Kept for the availability and delivery coverage checks in
            // ValidateRestaurantSelection.
            _searchService = searchService;
        }

        public override Task Initialize()
        {
            // Requires Prepare to have run. For menu navigations, the stored string is converted
            // back to an OrderMode before base initialization.
            _destination = _parameters.Destination;
            if (_destination == SelectedDestination.Menu)
            {
                _orderMode = (OrderMode)_parameters.OrderMode;
                _firedFromLocationsMenu = _parameters.FiredFromLocationsMenu;
            }
            return base.Initialize();
        }

        protected override OperationResult InitResultSuccess()
        {
            if (StateManager.CurrentHandoffSelection.DeliveryMode.InMultiDelivery())
            {
                // In a multi-delivery mode with no restaurants (null or empty), an info message
                // naming the lowercased mode replaces the base result, and its callback runs
                // FinishedLoading(false).
                if (Restaurants == null || !Restaurants.Any())
                {
                    var modeDescription = StateManager.CurrentHandoffSelection.DeliveryMode
                        .GetFriendlyDescription().ToLowerInvariant();
                    var message =
                        Language.GetText("FindLocations_Search_WithDeliveryHandoff_NoLocationsFound", modeDescription);
                    return OperationResult.ShowInfo(message, () => FinishedLoading(false));
                }
            }

            return base.InitResultSuccess();
        }

        protected override IEnumerable<BindableRestaurant> OnRestaurantsSet(
            IEnumerable<BindableRestaurant> restaurants)
        {
            // A null list stays null. Otherwise null entries, and restaurants lacking the current
            // delivery mode or time mode, are dropped. Where is deferred, so the handoff selection
            // is read when the result is enumerated, not when this method returns.
            return restaurants?.Where(restaurant =>
            {
                if (restaurant == null) return false;
                return restaurant.SupportsDeliveryMode(StateManager.CurrentHandoffSelection.DeliveryMode)
                       && restaurant.Supports(StateManager.CurrentHandoffSelection.TimeMode);
            });
        }

        #endregion

        #region Abstract method overrides

        protected override async Task OnValidRestaurantSelected(BindableRestaurant restaurant)
        {
            if (restaurant == null) return;
            // Picking a restaurant other than the basket's vendor closes the current basket before
            // navigating.
            if (restaurant.Id != CurrentBasket?.VendorId)
                BasketService.CloseBasket();

            if (_destination == SelectedDestination.Menu)
            {
                // Restaurants with online ordering or a national menu go straight to ordering
                // unless reached from the locations menu. All others, and every pick made from the
                // locations menu, open the vendor info popup with that flag.
                if ((restaurant.SupportsOnlineOrdering || restaurant.SupportsNationalMenu) && !_firedFromLocationsMenu)
                {
                    // "orderahead" opens the vendor menu; any other order mode opens the external
                    // product scanner for the restaurant.
                    if (_orderMode == "orderahead")
                    {
                        await NavigationService.Navigate<VendorMenuViewModel, VendorMenuViewModel.NavigationParameters>(
                            new VendorMenuViewModel.NavigationParameters(restaurant.Id));
                    }
                    else
                    {
                        await NavigationService.Navigate<ScanExternalProductViewModel, ScanExternalProductViewModel.NavigationParameters>(
                            new ScanExternalProductViewModel.NavigationParameters(restaurant.Id));
                    }
                }

                else
                {
                    await this.ShowPopupViewModel<VendorInfoViewModel, VendorInfoViewModel.NavigationParameters>(
                        new VendorInfoViewModel.NavigationParameters(restaurant.Id, _firedFromLocationsMenu));
                }
            }

            else
            {
                //go to vendor-specific offer list
                await NavigationService.Navigate<OffersListViewModel, OffersListViewModel.NavigationParameters>(
                    new OffersListViewModel.NavigationParameters(restaurant.Id));
            }
        }

        /// <summary>
        /// Returns true to let the pick proceed. Only the first failing check sets the error text,
        /// in this order: unsupported delivery mode, then unavailability at the wanted time, then
        /// delivery coverage for multi-delivery modes.
        /// </summary>
        protected override async Task<bool> ValidateRestaurantSelection(BindableRestaurant restaurant)
        {
            // Check deliverCoverage
            DeliveryAvailability availability = null;

            var errorTitle = string.Empty;
            var errorMessage = string.Empty;

            var handoffSelections = StateManager.CurrentHandoffSelection;
            var timeMode = handoffSelections.TimeMode;
            var currentMode = handoffSelections.DeliveryMode;

            //check to see if this restaurant supports the selected mode+time
            var modeDescription = currentMode.GetFriendlyDescription(restaurant);
            if (!restaurant.SupportsDeliveryMode(currentMode))
            {
                errorMessage = Language.GetText("FindLocations_DeliveryModeNotSupportedMessage");
                errorTitle = Language.GetText("FindLocations_DeliveryModeNotSupportedTitle", restaurant.Name,
                    modeDescription);
            }
            else if (timeMode != "manualfire") //don't check the manual fire
            {
                // With time mode "asap" the check uses DateTime.Now even if TimeWanted holds a
                // value. Any other time mode uses TimeWanted, or DateTime.Now when it is null.
                var timeToCheck = timeMode == "asap"
                                  || handoffSelections.TimeWanted == null
                    ? DateTime.Now
                    : handoffSelections.TimeWanted.Value;

                var result = await _searchService.IsAvailable(restaurant.Id,
                    currentMode, timeToCheck);

                if (!result)
                {
                    errorMessage = Language.GetText("FindLocations_DeliveryModeNotSupportedAtTimeMessage");
                    errorTitle = Language.GetText("FindLocations_DeliveryModeNotSupportedAtTimeTitle",
                        modeDescription);
                }
            }

            if (string.IsNullOrEmpty(errorMessage) && currentMode.InMultiDelivery())
            {
                // Coverage is checked only when no earlier error was found. The success callback
                // sets the error text when availability reports the restaurant cannot deliver,
                // writing the captured locals that the dialog check below reads.
                await SafeOperation(Task.Run(async () =>
                {
                    var supportedModes = restaurant.GetSupportedDeliveryModes().Where(m => m.InMultiDelivery())
                        .ToList();
                    // The chosen delivery mode is checked, falling back to the first supported one;
                    // with none, availability stays null and no coverage error is raised.
                    if (!supportedModes.IsNullOrEmpty())
                        availability = await _searchService.CheckDeliveryCoverage(restaurant.Id,
                            handoffSelections.Address, supportedModes.Contains(currentMode) ? currentMode : supportedModes.First(), handoffSelections.TimeMode,
                            handoffSelections.TimeWanted);
                }), () => CheckingDeliveryAvailability, false, null, () =>
                {
                    if (availability != null)
                    {
                        if (!availability.CanDeliver)
                        {
                            // The coverage message is followed by the localized prompt to change
                            // the selection.
                            errorMessage = availability.Message +
                                           Language.GetText("FindLocations_Delivery_ChangeSelection");
                            errorTitle = Language.GetText("FindLocations_Delivery_ChangeSelection_Title",
                                                          modeDescription);
                        }
                    }

                    return OperationResult.NoMessage();
                }, null);
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                var infoParameters = new DialogParameters
                {
                    Title = errorTitle,
                    Message = errorMessage,
                    PositiveButton = Language.GetText("FindLocations_Error_ViewLocations"),
                    NeutralButton = Language.GetText("FindLocations_Error_GoToMenu")
                };

                // HACK - this delay ensures that the VoiceOver reads everything
                if (AccessibilityManager.IsEnabled)
                    await Task.Delay(500);

                var selection = await InputService.GetChoiceAsync(infoParameters);

                // Choosing the neutral go-to-menu button accepts the restaurant despite the error.
                // The view-locations button, or any other choice, returns false.
                if (selection == ButtonType.Neutral)
                    return true;
                return  false;
            }

            return true;
        }

        #endregion

        #region IMvxViewModel<FindLocationsViewModel.NavigationParameters>

        /// <summary>
        /// Called before Initialize, which reads these parameters.
        /// </summary>
        public void Prepare(NavigationParameters parameter) => _parameters = parameter;

        #endregion
    }
}
