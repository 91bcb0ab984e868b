/*
 * Backs a screen that shows one placed order. It loads the order and its restaurant, exposes flags
 * and texts for binding, and offers commands for manual fire, curbside arrival, cancelling,
 * editing, creating an account, saving a favorite and reordering. MvvmCross passes the navigation
 * parameters to Prepare before Initialize runs; Initialize then fetches the order, then the
 * restaurant by the order's VendorId, and only after that works out the pending check-in state.
 * The Order and Restaurant setters raise change notifications for every computed property that
 * reads them. Most commands record themselves in CurrentCommand, run their service call through
 * SafeOperation with a busy-flag selector, and publish a command-finished message when they exit
 * early.
 */
namespace AppCore.ViewModels.Base
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using AppCore.Configuration;
    using AppCore.Data.Entities;
    using AppCore.Data.Repositories;
    using AppCore.Extensions;
    using AppCore.Logging;
    using AppCore.Services;
    using AppCore.ViewModels.Adapters;
    using AppCore.ViewModels.Checkout;
    using AppCore.ViewModels.User;
    using AppCore.ViewModels.Vendor;
    using MvvmCross.Commands;
    using MvvmCross.Localization;
    using MvvmCross.Plugin.Messenger;
    using MvvmCross.ViewModels;
    using MibeRex.Entities;

    public abstract class OrderDisplayViewModelBase : ViewModelBase, IMvxViewModel<OrderDisplayViewModelBase.NavigationParametersBase>
    {
        /// <summary>
        /// Error codes handed to CommandValidationLocalizedFailure by ValidatePassword,
        /// ValidateSaveFavorite and ValidateReOrder, so a failed validation can be told apart by
        /// the command that raised it.
        /// </summary>
        public const int PasswordError = 101;
        public const int SaveFavoriteError = 102;
        public const int ReorderError = 103;

        protected readonly ISearchService SearchService;

        private readonly IDialogInputService _inputService;
        private readonly IAccessibilityManager _accessibilityManager;
        private readonly IKeyValueStore _keyValueStore;
        private readonly IMvxMessenger _messenger;
        private readonly ILoginProviderService _loginProviderService;
        /// <summary>
        /// Set only by Prepare and read by Initialize, so Prepare must have run before Initialize
        /// dereferences it.
        /// </summary>
        private NavigationParametersBase _parameters;
        private OrderStatus _order;
        private Restaurant _restaurant;
        private bool _isPendingCheckIn;
        /// <summary>
        /// Built from Order.Fees during Initialize; stays null until then.
        /// </summary>
        private IList<BindableCustomFees> _customFees;
        private string _password;
        private string _favoriteName;
        private bool _isSavingFavorite;
        private bool _isCreatingAccount;
        private bool _isCreatingOrder;
        private bool _isManuallyFiringOrder;
        private bool _isCheckingInOrder;
        private bool _isCancelingOrder;
        private bool _isEditingOrder;
        /// <summary>
        /// Backing fields for commands that are created on first access and then reused.
        /// CurrentCommand is therefore set to the same instance that the view bound to.
        /// </summary>
        private ICommand _manualFireOrderCommand;
        private ICommand _oloCurbisdeArrivedCommand;
        private ICommand _cancelOrderCommand;
        private IMvxAsyncCommand _tryCancelOrderCommand;
        private ICommand _editOrderCommand;
        private ICommand _convertToAccountCommand;
        private ICommand _createAccountCommand;
        private ICommand _saveFavoriteCommand;
        private ICommand _saveAsFavoriteCommand;
        private ICommand _reorderCommand;
        private ICommand _displayManualFireInfoCommand;
        private ICommand _displayCustomerHandoffChargeInfoCommand;

        protected OrderDisplayViewModelBase(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ISearchService searchService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IDialogInputService inputService,
            IAccessibilityManager accessibilityManager,
            IKeyValueStore keyValueStore,
            ILoginProviderService loginProviderService,
            IMvxLanguageBinder languageBinder = null,
            IStateManager stateManager = null)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, languageBinder, stateManager: stateManager)
        {
            // The base class keeps the messenger as well; a private copy is kept for the
            // UpdateMostRecentOrder calls, which take it as an argument.
            SearchService = searchService;
            _inputService = inputService;
            _accessibilityManager = accessibilityManager;
            _keyValueStore = keyValueStore;
            _messenger = messenger;
            _loginProviderService = loginProviderService;
        }

        /// <summary>
        /// Carries the order id plus the curbside contact and vehicle details into Prepare.
        /// Initialize copies these details onto the view model's own read-only properties.
        /// </summary>
        public class NavigationParametersBase
        {
            public NavigationParametersBase()
            {
            }

            /// <summary>
            /// Leaves the vehicle and contact fields null and TimeWanted at DateTime's default.
            /// That default is only shown for orders whose TimeMode is not "asap".
            /// </summary>
            public NavigationParametersBase(string orderId)
            {
                this.OrderId = orderId;
            }

            public NavigationParametersBase(
                string orderId,
                string contactNumber,
                string vehicleMake,
                string vehicleModel,
                string vehicleLicensePlate,
                string vehicleColor,
                DateTime timeWanted)
            {
                this.OrderId = orderId;
                this.ContactNumber = contactNumber;
                this.VehicleMake = vehicleMake;
                this.VehicleModel = vehicleModel;
                this.VehicleLicensePlate = vehicleLicensePlate;
                this.VehicleColor = vehicleColor;
                this.TimeWanted = timeWanted;
            }

            public string OrderId { get; set; }

            public string VehicleMake { get; set; }

            public string VehicleModel { get; set; }

            public string VehicleLicensePlate { get; set; }

            public string VehicleColor { get; set; }

            public string ContactNumber { get; set; }

            /// <summary>
            /// Used only when the loaded order's TimeMode is not "asap". Asap orders take their
            /// ready time instead.
            /// </summary>
            public DateTime TimeWanted { get; set; }
        }

        /// <summary>
        /// Checked by ValidateReOrder before ReOrderCommand may run.
        /// </summary>
        public abstract bool CanReOrder { get; }

        public abstract bool ShowTimePlaced { get; }

        /// <summary>
        /// Feeds HasBannerMessage and decides which accessibility announcement HandleCheckInStatus
        /// makes.
        /// </summary>
        public abstract bool ShowThankYou { get; }

        public override async Task Initialize()
        {
            // The whole load runs on a background task inside SafeOperation, with InitResultError
            // and InitResultSuccess as the outcome handlers. base.Initialize only runs once this
            // has been awaited.
            await this.SafeOperation(Task.Run(async () =>
            {
                this.Order = await UserService.GetOrder(_parameters.OrderId).ConfigureAwait(false);
                // Must follow the order fetch, because the restaurant is looked up by the order's
                // VendorId.
                this.Restaurant = await SearchService.GetRestaurant(Order.VendorId).ConfigureAwait(false);
                // Runs after both loads, because SupportsCurbside and OrderNeedsOloCheckin read
                // Order, and the status setter raises VendorThankYouInstruction, which needs the
                // restaurant.
                await UpdatePendingCheckInStatus();

                // Update recent order after Restaurant has been loaded
                if (Configuration.CurbsideTrackingProvider == CurbsideTrackingProvider.FlyBuy && !StateManager.IsUserLoggedIn)
                {
                    // Refreshes the stored most recent order for a guest when the configured
                    // tracking provider matches, now that the restaurant is available.
                    _keyValueStore.UpdateMostRecentOrder(Order, _messenger, true);
                }

                // When curbside tracking is not supported but the order still waits for a
                // check-in, the order id is registered as pending. AddOrderIdPendingCheckIn's
                // early return cannot fire here, because SupportsCurbside is false.
                if (!SupportsCurbside && this.OrderNeedsOloCheckin)
                {
                    await AddOrderIdPendingCheckIn();
                }

                this.CustomFees = BasketService.GetBindableCustomFees(Order.Fees);
                this.ContactNumber = _parameters.ContactNumber;
                this.VehicleMake = _parameters.VehicleMake;
                this.VehicleModel = _parameters.VehicleModel;
                this.VehicleLicensePlate = _parameters.VehicleLicensePlate;
                this.VehicleColor = _parameters.VehicleColor;
                // For asap orders this uses the order's ready time, or the current time if there
                // is none. Every other mode uses the time passed in the parameters. Example:
                // TimeMode "asap" with ReadyTime 12:30 gives 12:30; TimeMode "advance" gives
                // _parameters.TimeWanted.
                this.TimeWanted = Order?.TimeMode == "asap" ? this.Order?.ReadyTime ?? DateTime.Now : this._parameters.TimeWanted;
            }), null, false, InitResultError, InitResultSuccess);
            await base.Initialize();
        }

        public OrderStatus Order
        {
            get => _order;
            // Replacing the order invalidates every flag derived from it, so all three dependent
            // groups are raised along with the property itself.
            internal set
            {
                _order = value;
                this.RaisePropertyChanged(() => Order);
                RaiseOrderPropertiesChanged();
                RaiseOrderRestaurantPropertiesChanged();
                RaiseUserLoginOrderPropertiesChanged();
            }
        }

        public Restaurant Restaurant
        {
            get => _restaurant;
            // Raises only the group that depends on both the restaurant and the order; order-only
            // flags are unaffected.
            protected set
            {
                _restaurant = value;
                this.RaisePropertyChanged(() => Restaurant);
                RaiseOrderRestaurantPropertiesChanged();
            }
        }

        public bool IsPendingCheckIn
        {
            get => _isPendingCheckIn;
            // VendorThankYouInstruction and ShowThankYou change with this value, so they are
            // raised here too.
            private set
            {
                _isPendingCheckIn = value;
                this.RaisePropertyChanged(() => VendorThankYouInstruction);
                this.RaisePropertyChanged(() => IsPendingCheckIn);
                this.RaisePropertyChanged(() => ShowThankYou);
            }
        }

        /// <summary>
        /// True when either the thank-you banner or the manual fire instructions should be shown.
        /// </summary>
        public bool HasBannerMessage => ShowThankYou || DisplayManualFireInstructions;

        public bool HasCustomFees => CustomFees.Any();

        /// <summary>
        /// Hides the ready time for orders waiting on manual fire, completed or canceled, and for
        /// orders with no ready time. Reads Order without a null check, so it relies on Initialize
        /// having loaded it.
        /// </summary>
        public bool ShowReadyAt => Order.Status.NotIn<OrderState>("pending manual fire", "completed", "canceled") &&
                                   Order.ReadyTime.HasValue;

        public bool ShowCustomerHandoffCharge => Order.CustomerHandoffCharge > 0;

        /// <summary>
        /// Only signed-in users can save favorites, and only for orders whose Mode is "orderahead".
        /// </summary>
        public bool CanSaveAsFavorite => StateManager.IsUserLoggedIn && Order.Mode == "orderahead";

        public bool CanCreateAccount => !StateManager.IsUserLoggedIn && SupportsOloAuthentication;

        public bool CanEditCancelOrder => Order.IsEditable && StateManager.IsUserLoggedIn;

        /// <summary>
        /// Requires the restaurant to support feedback. A missing restaurant counts as no support.
        /// Orders still waiting for manual fire are excluded.
        /// </summary>
        public bool CanLeaveFeedback => (Restaurant?.SupportsFeedback ?? false) && Order?.Status != "pending manual fire";

        public bool CanTrackOrder => Order?.DeliveryMode == "dispatch";

        /// <summary>
        /// Drive-thru orders that are pending manual fire are excluded.
        /// </summary>
        public bool CanManualFire => Order?.Status == "pending manual fire" && Order?.DeliveryMode != "drivethru";

        /// <summary>
        /// Needs both a non-empty CurbsideToken and a delivery mode listed in the configured
        /// supported handoff modes. Example: a token is set and the list is ["curbside"]; a
        /// "pickup" order gives false.
        /// </summary>
        public bool SupportsCurbside => !string.IsNullOrEmpty(this.Configuration.CurbsideToken) && Order.DeliveryMode.In(this.Configuration.CurbsideSupportedHandoffModes.ToArray());

        /// <summary>
        /// Orders that still need a check-in get the check-in flow instead of the manual fire
        /// instructions.
        /// </summary>
        public bool DisplayManualFireInstructions => Order?.Status == "pending manual fire" && !this.OrderNeedsOloCheckin;

        /// <summary>
        /// True only when the restaurant lets the handoff be chosen at manual fire time and the
        /// order is waiting for manual fire. The arrival command then skips its own manual fire
        /// call.
        /// </summary>
        public bool DeliveryModeSelectionDeferred => (Restaurant?.AllowHandoffChoiceAtManualFire ?? false) && Order?.Status == "pending manual fire";

        /// <summary>
        /// Falls back to an empty string until both the order and the restaurant are loaded.
        /// </summary>
        public string HandoffDescription => (Restaurant == null || Order == null) ? string.Empty : Restaurant.GetHandoffLabel(Order.DeliveryMode);

        public string VendorThankYouHeader => Language.GetText("OrderPlaced_MessageHeader");

        public string FlyBuyCustomerToken => StateManager.FlyBuyCustomerToken;

        /// <summary>
        /// Reads the key-value store again on every access, so each use below sees the current
        /// guest details.
        /// </summary>
        private GuestUserDetails _guestUserDetails => _keyValueStore.Get<GuestUserDetails>(Data.Entities.KeyValuePair.StoreKey.GuestUserDetails);

        public string UserFullName
        {
            get
            {
                if (StateManager.IsUserLoggedIn)
                {
                    // A signed-in user with no CurrentUser yields an empty string, not a lone
                    // space.
                    return StateManager.CurrentUser != null ? StateManager.CurrentUser.FirstName + " " + StateManager.CurrentUser.LastName : string.Empty;
                }

                return _guestUserDetails != null ? _guestUserDetails.FirstName + " " + _guestUserDetails.LastName : string.Empty;
            }
        }

        /// <summary>
        /// Signed-in users take their account email; guests take the stored guest email. Either may
        /// be null.
        /// </summary>
        public string EmailAddress => StateManager.IsUserLoggedIn ? StateManager.CurrentUser?.EmailAddress : _guestUserDetails?.EmailAddress;

        public bool SupportsOloAuthentication => _loginProviderService.SupportsOloAuthentication;

        public bool OrderNeedsOloCheckin => this.Order.PendingOloCheckin();

        /// <summary>
        /// Builds the identifier for curbside tracking. A signed-in user's email is hashed as is. A
        /// guest's email has a new Guid appended before hashing, so each call gives a different
        /// value. With no signed-in user and no stored guest details, the empty string is returned
        /// without hashing.
        /// </summary>
        public string GetUserIdentifierForCurbsideTracking()
        {
            var userIdentifier = string.Empty;

            if (StateManager.IsUserLoggedIn)
            {
                userIdentifier = CurrentUser.EmailAddress;
            }
            else if (_guestUserDetails != null)
            {
                userIdentifier = _guestUserDetails.EmailAddress + Guid.NewGuid();
            }
            else
            {
                return userIdentifier;
            }

            // The hash produced by CalculateSha256Hash is cut down by Left(36).
            return userIdentifier.CalculateSha256Hash().Left(36);
        }

        public void StoreFlyBuyCustomerToken(string token)
        {
            StateManager.FlyBuyCustomerToken = token;
        }

        /// <summary>
        /// Chooses the thank-you text. While a check-in is pending, a check-in prompt wins: the
        /// curbside one if curbside is supported, otherwise the arrival notice if the order needs a
        /// check-in. In any other case the delivery mode picks a restaurant label key.
        /// </summary>
        public string VendorThankYouInstruction
        {
            get
            {
                if (Order == null || Restaurant == null)
                {
                    return string.Empty;
                }

                // If a check-in is pending but neither branch below applies, control falls through
                // to the delivery mode labels.
                if (this.IsPendingCheckIn)
                {
                    if (SupportsCurbside)
                    {
                        return Language.GetText("OrderDisplay_CanCheckin_Message");
                    }
                    else if (OrderNeedsOloCheckin)
                    {
                        return Language.GetText("OrderDisplay_OloCurbsideNotification_ThankYouMessage");
                    }
                }

                // Delivery modes outside the six cases leave the key empty.
                var key = string.Empty;
                switch (Order.DeliveryMode)
                {
                    case "pickup":
                        key = "thanks_counterpickup_instructions";
                        break;
                    case "curbside":
                        key = "thanks_curbsidepickup_instructions";
                        break;
                    case "delivery":
                        key = "thanks_delivery_instructions";
                        break;
                    case "dispatch":
                        key = "thanks_dispatch_instructions";
                        break;
                    case "drivethru":
                        key = "thanks_drivethru_instructions";
                        break;
                    case "dinein":
                        key = "thanks_dinein_instructions";
                        break;
                }

                // Example: a "delivery" order at a restaurant whose label
                // thanks_delivery_instructions is "Ring the bell" returns "Ring the bell". If that
                // label is missing or empty, the generic OrderPlaced_Message text is used.
                var result = Restaurant?.Labels?.FirstOrDefault(x => x.Key == key)?.Value;
                return !string.IsNullOrEmpty(result) ? result : Language.GetText("OrderPlaced_Message");
            }
        }

        public async Task UpdatePendingCheckInStatus()
        {
            // && binds tighter than ||, so this reads (SupportsCurbside && pending status) ||
            // OrderNeedsOloCheckin. When SupportsCurbside is false the async status query is never
            // made. Example: curbside not supported and the order needs a check-in gives true with
            // no query.
            this.IsPendingCheckIn = this.SupportsCurbside && await this.GetPendingCheckInStatusForOrderAsync(this.Order) || this.OrderNeedsOloCheckin;
        }

        public string OrderStatusHeader
        {
            get
            {
                var defaultOrderStatus = this.Language.GetText("OrderDisplay_Status");
                // When manual fire instructions are shown, the manual fire header is used. If its
                // lookup returns null, the default header is used instead.
                return this.DisplayManualFireInstructions ? this.Language.GetText("ManualFire_StatusHeader") ?? defaultOrderStatus : defaultOrderStatus;
            }
        }

        /// <summary>
        /// SetProperty raises the notification; HasCustomFees is not raised with it.
        /// </summary>
        public IList<BindableCustomFees> CustomFees
        {
            get => _customFees;
            private set => SetProperty(ref _customFees, value);
        }

        /// <summary>
        /// Bound input read by ValidatePassword and ConvertToAccountCommand.
        /// </summary>
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                this.RaisePropertyChanged(() => Password);
            }
        }

        /// <summary>
        /// Holds the name entered in the favorite prompt; both favorite commands read it when
        /// saving.
        /// </summary>
        public string FavoriteName
        {
            get => _favoriteName;
            set
            {
                _favoriteName = value;
                this.RaisePropertyChanged(() => FavoriteName);
            }
        }

        /// <summary>
        /// The loading indicator with its localized text is toggled before the flag is stored. The
        /// other busy flags below follow the same pattern, each with its own text.
        /// </summary>
        public bool IsSavingFavorite
        {
            get => _isSavingFavorite;
            set
            {
                this.ToggleLoadingIndicator(Language.GetText("OrderDisplay_SaveFavorite_Loading"), value);
                SetProperty(ref _isSavingFavorite, value);
            }
        }

        /// <summary>
        /// Unlike the other busy flags, this one does not toggle a loading indicator.
        /// </summary>
        public bool IsCreatingAccount
        {
            get => _isCreatingAccount;
            set
            {
                _isCreatingAccount = value;
                this.RaisePropertyChanged(() => IsCreatingAccount);
            }
        }

        public bool IsCreatingOrder
        {
            get => _isCreatingOrder;
            set
            {
                this.ToggleLoadingIndicator(Language.GetText("OrderDisplay_CreateOrder_Loading"), value);
                SetProperty(ref _isCreatingOrder, value);
            }
        }

        public bool IsManuallyFiringOrder
        {
            get => _isManuallyFiringOrder;
            protected set
            {
                this.ToggleLoadingIndicator(Language.GetText("ManualFire_SendingMessage"), value);
                SetProperty(ref _isManuallyFiringOrder, value);
            }
        }

        public bool IsCheckingInOrder
        {
            get => _isCheckingInOrder;
            protected set
            {
                this.ToggleLoadingIndicator(Language.GetText("OrderDisplay_Curbside_Checkin_Loading"), value);
                SetProperty(ref _isCheckingInOrder, value);
            }
        }

        public bool IsCancelingOrder
        {
            get => _isCancelingOrder;
            protected set
            {
                this.ToggleLoadingIndicator(Language.GetText("OrderDisplay_CancelOrder_Loading"), value);
                SetProperty(ref _isCancelingOrder, value);
            }
        }

        public bool IsEditingOrder
        {
            get => _isEditingOrder;
            set
            {
                this.ToggleLoadingIndicator(Language.GetText("OrderDisplay_EditOrder_Loading"), value);
                _isEditingOrder = value;
                this.RaisePropertyChanged(() => IsEditingOrder);
            }
        }

        /// <summary>
        /// Copied from the navigation parameters during Initialize; no change notification is
        /// raised for them.
        /// </summary>
        public string VehicleMake { get; private set; }

        public string VehicleModel { get; private set; }

        public string VehicleColor { get; private set; }

        public string VehicleLicensePlate { get; private set; }

        public string ContactNumber { get; private set; }

        public DateTime TimeWanted { get; private set; }

        /// <summary>
        /// Captures the OperationResult returned by BeginManualFireOrder, so the success callback
        /// can log the event and hand that result back to SafeOperation. The command cannot run
        /// again while IsManuallyFiringOrder is true.
        /// </summary>
        public ICommand ManualFireOrderCommand => _manualFireOrderCommand ?? (_manualFireOrderCommand =
            new MvxCommand(
                async () =>
                {
                    var result = OperationResult.NoMessage();
                    Func<OperationResult> successCallback = () =>
                    {
                        this.LogEvent("ManualFire", "Check In Successful", string.Empty);

                        return result;
                    };

                    CurrentCommand = ManualFireOrderCommand;
                    await SafeOperation(
                        async () => { result = await this.BeginManualFireOrder(Order, Restaurant); },
                        () => IsManuallyFiringOrder,
                        onSuccess: successCallback);
                }, () => !IsManuallyFiringOrder));

        /// <summary>
        /// Handles the user reporting arrival. Whether the restaurant expects an arrival message
        /// for this delivery mode decides the path. If it does, the arrival status comes from the
        /// CheckInViewModel sub view model. If it does not, the arrival is posted straight to
        /// UserService.NotifyOloCurbsideArrival. Both paths end in HandleUpdates.
        /// </summary>
        public ICommand OloCurbisdeArrivedCommand => _oloCurbisdeArrivedCommand ?? (_oloCurbisdeArrivedCommand =
                new MvxAsyncCommand(
                    async () =>
                    {
                        var orderNeedsCheckInMessage = Restaurant.SupportedArrivalMessageHandoffModes.Contains(Order.DeliveryMode);

                        ArrivalStatus updatedArrivalStatus = null;

                        // Shared tail for both paths. A non-empty status is written onto the order
                        // and its dependent texts are raised. The pending state is then refreshed,
                        // and HandleCheckInStatus treats only the status "arrived" as success.
                        Func<Task> HandleUpdates = async () =>
                        {
                            if (!string.IsNullOrEmpty(updatedArrivalStatus))
                            {
                                Order.ArrivalStatus = updatedArrivalStatus;
                                this.RaisePropertyChanged(() => OrderNeedsOloCheckin);
                                this.RaisePropertyChanged(() => VendorThankYouInstruction);
                            }

                            await UpdatePendingCheckInStatus();

                            await this.HandleCheckInStatus(Order.ArrivalStatus == "arrived");
                        };

                        CurrentCommand = OloCurbisdeArrivedCommand;

                        await SafeOperation(
                            Task.Run(async () =>
                            {
                                // An order still waiting for manual fire is fired first, with no
                                // handoff details, unless the handoff choice is deferred to manual
                                // fire time. If firing fails, an error result is returned and the
                                // arrival step is skipped.
                                if (Order.Status == "pending manual fire" && !DeliveryModeSelectionDeferred)
                                {
                                    var isManualFireSuccessful = await UserService.ManualFireOrder(Order, null, null);
                                    if (!isManualFireSuccessful)
                                    {
                                        return OperationResult.ShowError(Language.GetText("ManualFire_ErrorMessage"));
                                    }
                                }

                                // The arrival is left to the CheckInViewModel opened in the
                                // success callback.
                                if (orderNeedsCheckInMessage)
                                {
                                    return OperationResult.NoMessage();
                                }

                                var arrivedOrder = await UserService.NotifyOloCurbsideArrival(Order.Id);
                                // Stored in the captured variable so the success callback's
                                // HandleUpdates can apply it on the view model.
                                updatedArrivalStatus = arrivedOrder.ArrivalStatus;
                                return OperationResult.NoMessage();
                            }),
                            () => IsCheckingInOrder,
                            false,
                            null,
                            null,
                            async () =>
                            {
                                // The sub view model hands back its ArrivalStatus through the
                                // callback, which then runs the same update path as the direct
                                // branch.
                                if (orderNeedsCheckInMessage)
                                    await (ShowSubViewModel<CheckInViewModel, ArrivalStatus, CheckInViewModel.NavigationParameters>(new CheckInViewModel.NavigationParameters(this.Order.Id),
                                        async (arrivalStatus) =>
                                        {
                                            updatedArrivalStatus = arrivalStatus;
                                            await HandleUpdates();
                                        }));
                                else
                                    await HandleUpdates();

                                return OperationResult.NoMessage();
                            },
                            false);
                    }, () => !IsCheckingInOrder, false));

        /// <summary>
        /// Unlike the cached commands, this property and the next two build a new command on every
        /// access.
        /// </summary>
        public ICommand TrackOrderCommand => new MvxAsyncCommand(
            () => NavigationService.Navigate<DispatchSummaryViewModel, DispatchSummaryViewModel.NavigationParameters>(new DispatchSummaryViewModel.NavigationParameters(Order.Id)));

        public ICommand FeedbackCommand => new MvxAsyncCommand(() =>
            ShowFeedback(GetFriendlyStartedFromName(), Order, Restaurant));

        public ICommand ShowInfoCommand => new MvxAsyncCommand(() =>
            ShowPopupViewModel<VendorInfoViewModel, VendorInfoViewModel.NavigationParameters>(new VendorInfoViewModel.NavigationParameters(Order.VendorId, false)));

        /// <summary>
        /// Cancels without asking for confirmation; TryCancelOrderCommand asks first.
        /// </summary>
        [Obsolete("Use TryCancelOrderCommand instead")]
        public ICommand CancelOrderCommand => _cancelOrderCommand ?? (_cancelOrderCommand =
            new MvxAsyncCommand(
                async () =>
                {
                    CurrentCommand = this.CancelOrderCommand;

                    // When editing or cancelling is not allowed, the command still publishes a
                    // finished message, so the view is told it completed.
                    if (!this.CanEditCancelOrder)
                    {
                        this.PublishCommandFinishedMessage(NoError);
                        return;
                    }

                    await SafeOperation(
                        Task.Run(async () => { await UserService.CancelOrder(Order.Id); }),
                        () => IsCancelingOrder,
                        false,
                        null,
                        null,
                        this.OnCancelOrderSuccess);
                },
                () => !IsCancelingOrder));

        /// <summary>
        /// Asks for confirmation before cancelling, then runs the same cancel call and success
        /// handler as CancelOrderCommand.
        /// </summary>
        public IMvxAsyncCommand TryCancelOrderCommand => _tryCancelOrderCommand ?? (_tryCancelOrderCommand =
        new MvxAsyncCommand(
            async () =>
            {
                CurrentCommand = TryCancelOrderCommand;

                if (!CanEditCancelOrder)
                {
                    this.PublishCommandFinishedMessage(NoError);
                    return;
                }

                // Request confirmation for canceling the Order
                var choiceParameters = new DialogParameters
                {
                    Title = Language.GetText("OrderDisplay_CancelConfirm"),
                    PositiveButton = Language.GetText("Dialog_No"),
                    NegativeButton = Language.GetText("Dialog_Yes")
                };

                var button = await _inputService.GetChoiceAsync(choiceParameters);
                if (button == ButtonType.Positive)
                {
                    // 'No' clicked, cancel further actions
                    this.PublishCommandFinishedMessage(NoError);
                    return;
                }

                // Any result other than Positive, including the Yes button, continues to the
                // cancel call.
                await SafeOperation(
                    Task.Run(async () => await UserService.CancelOrder(Order.Id)),
                    () => IsCancelingOrder,
                    false,
                    null,
                    null,
                    this.OnCancelOrderSuccess);
            }));

        /// <summary>
        /// After a cancel, the order id is removed from the pending check-ins before the
        /// confirmation dialog. Once the dialog is closed, the navigation stack is cleared and
        /// replaced with the order's details screen.
        /// </summary>
        private async Task<OperationResult> OnCancelOrderSuccess()
        {
            await this.RemoveOrderIdPendingCheckIn();

            await InputService.GetChoiceAsync(new DialogParameters
            {
                Message = Language.GetText("OrderDisplay_CancelOrder_SuccessMessage"),
                PositiveButton = Language.GetText("DefaultDialogOKText"),
            });

            await this.ClearStackAndShowViewModel<OrderDetailsViewModel, OrderDetailsViewModel.NavigationParameters>(
                new OrderDetailsViewModel.NavigationParameters(Order.Id));

            return OperationResult.NoMessage();
        }

        /// <summary>
        /// Asks the basket service to edit the order, then opens the basket. CurrentCommand is set
        /// inside the operation. When editing is not allowed, the operation completes without a
        /// call.
        /// </summary>
        public ICommand EditOrderCommand => _editOrderCommand ?? (_editOrderCommand =
            new MvxAsyncCommand(
                () =>
                {
                    return SafeOperation(
                        () =>
                        {
                            CurrentCommand = EditOrderCommand;

                            if (!CanEditCancelOrder)
                            {
                                return Task.CompletedTask;
                            }
                            return BasketService.EditOrder(Order.Id);
                        },
                        () => IsEditingOrder,
                        false,
                        null,
                        null,
                        async () =>
                        {
                            // Checked again because the operation succeeds without doing anything
                            // when editing is not allowed. This stops navigation in that case. The
                            // handoff selection is reset before the basket screen replaces the
                            // stack.
                            if (CanEditCancelOrder)
                            {
                                StateManager.CurrentHandoffSelection.ResetDetails();
                                await base.ClearStackAndShowViewModel<BasketViewModel, BasketViewModel.NavigationParameters>(null);
                            }

                            return OperationResult.NoMessage();
                        });
                }, () => !IsEditingOrder));

        /// <summary>
        /// ValidatePassword runs first and sets CurrentCommand to this command. The success
        /// callback is only attached when the login provider supports this authentication, because
        /// the operation does nothing otherwise.
        /// </summary>
        [Obsolete("CreateAccountCommand should be used instead")]
        public ICommand ConvertToAccountCommand => _convertToAccountCommand ?? (_convertToAccountCommand =
            AsyncValidatedCommand(
                async (obj, token) =>
                {
                    Func<OperationResult> successCallback = () =>
                    {
                        this.RaiseUserLoginPropertiesChanged();
                        this.RaiseUserLoginOrderPropertiesChanged();
                        return OperationResult.NoMessage();
                    };

                    await SafeOperation(
                        Task.Run(async () =>
                        {
                            if (!SupportsOloAuthentication)
                            {
                                return;
                            }
                            await UserService.ConvertToAccount(Order.Id, Password);
                        }),
                        () => IsCreatingAccount,
                        onSuccess: SupportsOloAuthentication ? successCallback : null);
                },
                ValidatePassword,
                (obj) => !IsCreatingAccount));

        /// <summary>
        /// Prompts for a password, using IsValidPassword as the input validator, then converts the
        /// guest order into an account. If the feature is unsupported, or the prompt returns a
        /// blank value, a finished message is published and nothing is sent.
        /// </summary>
        public ICommand CreateAccountCommand => _createAccountCommand ?? (_createAccountCommand =
            new MvxCommand(
                async () =>
                {
                    CurrentCommand = CreateAccountCommand;

                    if (!SupportsOloAuthentication)
                    {
                        this.PublishCommandFinishedMessage(NoError);
                        return;
                    }

                    var inputParameters =
                        new InputDialogParameters
                        {
                            Title = Language.GetText("OrderDisplay_CreateAccount_PasswordPromptTitle"),
                            Message = Language.GetText("OrderDisplay_CreateAccount_PasswordPromptMessage"),
                            Hint = Language.GetText("OrderDisplay_CreateAccount_PasswordPromptHint"),
                            PositiveButton = Language.GetText("Button_Submit"),
                            NeutralButton = Language.GetText("Button_Cancel"),
                            Type = InputType.Password,
                        };

                    var password = await _inputService.GetStringAsync(inputParameters, input => input.IsValidPassword());
                    if (string.IsNullOrWhiteSpace(password))
                    {
                        this.PublishCommandFinishedMessage(NoError);
                        return;
                    }

                    await SafeOperation(
                    Task.Run(async () =>
                    {
                        await UserService.ConvertToAccount(Order.Id, password);
                    }),
                        () => IsCreatingAccount,
                        onSuccess: OnCreateAccountSuccess);
                }));

        /// <summary>
        /// Raises the account-related flags only when this authentication is supported.
        /// CanCreateAccount and the login-dependent order flags then reflect the new sign-in state.
        /// </summary>
        private OperationResult OnCreateAccountSuccess()
        {
            if (SupportsOloAuthentication)
            {
                this.RaiseUserLoginPropertiesChanged();
                this.RaiseUserLoginOrderPropertiesChanged();
            }
            return OperationResult.NoMessage();
        }

        /// <summary>
        /// Reads FavoriteName from binding instead of prompting. ValidateSaveFavorite gates it on
        /// CanSaveAsFavorite first.
        /// </summary>
        [Obsolete("Use SaveAsFavoriteCommand instead")]
        public ICommand SaveFavoriteCommand => _saveFavoriteCommand ?? (_saveFavoriteCommand =
            this.AsyncValidatedCommand(
                async (obj, token) =>
                {
                    Fave favorite = null;
                    Func<OperationResult> successCallback = () =>
                    {
                        // favorite stays null when the name was blank. The save is then skipped,
                        // so no event is logged and no message is shown.
                        if (favorite == null)
                        {
                            return OperationResult.NoMessage();
                        }

                        LogEvent("Favorite", GetFriendlySavedFromName(), FavoriteName);

                        return OperationResult.ShowInfo(Language.GetText("OrderDisplay_FavoriteSaved"));
                    };

                    await this.SafeOperation(
                        Task.Run(async () =>
                        {
                            if (string.IsNullOrWhiteSpace(FavoriteName))
                            {
                                return;
                            }
                            favorite = await BasketService.SaveOrderAsFavorite(Order.Id, FavoriteName);
                        }),
                        () => IsSavingFavorite,
                        onSuccess: successCallback);
                },
                this.ValidateSaveFavorite));

        /// <summary>
        /// Prompts for a favorite name and saves the order under it. When saving is not allowed, an
        /// explanatory dialog is shown instead of the prompt.
        /// </summary>
        public ICommand SaveAsFavoriteCommand => _saveAsFavoriteCommand ?? (_saveAsFavoriteCommand =
            new MvxCommand(
                async () =>
                {
                    CurrentCommand = SaveAsFavoriteCommand;

                    if (!CanSaveAsFavorite)
                    {
                        var choiceParameters = new DialogParameters
                        {
                            Message = Language.GetText("OrderDisplay_SaveFavorite_Error"),
                            PositiveButton = Language.GetText("Button_Ok")
                        };

                        await _inputService.GetChoiceAsync(choiceParameters);

                        this.PublishCommandFinishedMessage(NoError);
                        return;
                    }

                    var inputParameters = new InputDialogParameters
                    {
                        Title = Language.GetText("OrderDisplay_FavoritePrompt"),
                        Hint = Language.GetText("OrderDisplay_FavoritePromptPlaceholder"),
                        PositiveButton = Language.GetText("Button_Submit"),
                        NeutralButton = Language.GetText("Button_Cancel")
                    };

                    // Stored on the bound property, so the success callback's log entry uses the
                    // entered name.
                    FavoriteName = await _inputService.GetStringAsync(inputParameters);

                    if (string.IsNullOrWhiteSpace(FavoriteName))
                    {
                        this.PublishCommandFinishedMessage(NoError);
                        return;
                    }

                    Fave favorite = null;
                    Func<OperationResult> successCallback = () =>
                    {
                        // A null result from the save means no event is logged and no info message
                        // is shown.
                        if (favorite == null)
                        {
                            return OperationResult.NoMessage();
                        }

                        LogEvent("Favorite", GetFriendlySavedFromName(), FavoriteName);

                        return OperationResult.ShowInfo(Language.GetText("OrderDisplay_FavoriteSaved"));
                    };

                    await SafeOperation(
                        Task.Run(async () =>
                        {
                            favorite = await BasketService.SaveOrderAsFavorite(Order.Id, FavoriteName);
                        }),
                        () => IsSavingFavorite,
                        onSuccess: successCallback);
                }));

        /// <summary>
        /// ValidateReOrder must pass, via the derived class's CanReOrder, before a basket is
        /// created from the order. The string argument is not used by the body.
        /// </summary>
        public ICommand ReOrderCommand => _reorderCommand ?? (_reorderCommand =
            this.AsyncValidatedCommand<string>(
                async (name, token) =>
                {
                    await SafeOperation(
                        () => BasketService.CreateBasketFromOrder(Order.Id),
                        () => IsCreatingOrder,
                        false,
                        null,
                        null,
                        async () =>
                        {
                            LogEvent("CreateBasket", "FromOrder");
                            // The handoff selection is cleared so the new basket does not carry
                            // over earlier handoff details.
                            StateManager.CurrentHandoffSelection.ResetDetails();

                            // If the new basket has any validation message in the "Warning"
                            // category, an AwaitDialogCompletionMessage is published before
                            // navigating to the basket.
                            if (StateManager.CurrentBasket != null && StateManager.CurrentBasket.ValidationMessages != null && StateManager.CurrentBasket.ValidationMessages.Any(vm => vm.Category == "Warning"))
                                Messenger.Publish(new AwaitDialogCompletionMessage(this));

                            await NavigationService.Navigate<BasketViewModel>();
                            return OperationResult.NoMessage();
                        });
                },
                ValidateReOrder));

        /// <summary>
        /// Shows the manual fire explanation, with the order's delivery mode described for this
        /// restaurant. It does so only while the manual fire instructions are displayed.
        /// </summary>
        public ICommand DisplayManualFireInfoCommand => _displayManualFireInfoCommand ?? (_displayManualFireInfoCommand =
            new MvxCommand(
                async () =>
                {
                    CurrentCommand = DisplayManualFireInfoCommand;

                    await DisplayInfoAsync(
                        Language.GetText("ManualFire_About", Order.DeliveryMode.GetFriendlyDescription(Restaurant)),
                        Language.GetText("ManualFire_Tutorial"),
                        () => this.DisplayManualFireInstructions);
                }));

        public ICommand DisplayCustomerHandoffChargeInfoCommand => _displayCustomerHandoffChargeInfoCommand ?? (_displayCustomerHandoffChargeInfoCommand =
            new MvxCommand(
                async () =>
                {
                    CurrentCommand = DisplayCustomerHandoffChargeInfoCommand;

                    await DisplayInfoAsync(
                        Language.GetText("OrderDisplay_AboutDispatch", Order.DeliveryMode.GetFriendlyDescription(Restaurant)),
                        Language.GetText("Dispatch_DeliveryChargeDescription"),
                        () => this.ShowCustomerHandoffCharge);
                }));

        /// <summary>
        /// The predicate is evaluated when the command runs, not when it was built, so it sees the
        /// current order state. In every case a finished message is published; when the dialog is
        /// shown, that happens only after it closes.
        /// </summary>
        private async Task DisplayInfoAsync(string title, string message, Func<bool> canShowInfo)
        {
            if (!canShowInfo())
            {
                this.PublishCommandFinishedMessage(NoError);
                return;
            }

            var dialogParamters = new DialogParameters
            {
                Title = title,
                Message = message,
                PositiveButton = Language.GetText("Button_Ok")
            };

            await _inputService.GetChoiceAsync(dialogParamters);
            this.PublishCommandFinishedMessage(NoError);
        }

        /// <summary>
        /// Lets the view report a dialog it dismissed. A finished message is published for that
        /// command with the code -1 instead of NoError.
        /// </summary>
        public void DialogCanceledFromCommand(ICommand command)
        {
            this.CurrentCommand = command;
            this.PublishCommandFinishedMessage(-1);
        }

        public void LogStoreReviewEvent()
        {
            LogEvent("AppReview", GetFriendlyStartedFromName(), string.Empty);
        }

        private string GetFriendlyStartedFromName()
        {
            return $"StartedFrom{GetFriendlyClassName()}";
        }

        private string GetFriendlySavedFromName()
        {
            return $"SavedFrom{GetFriendlyClassName()}";
        }

        /// <summary>
        /// Strips "ViewModelBase" first and then "ViewModel" from the runtime type name. Example: a
        /// derived type named ReceiptViewModel gives "Receipt", so the event labels become
        /// "StartedFromReceipt" and "SavedFromReceipt". If "ViewModel" were removed first,
        /// "ViewModelBase" would leave "Base" behind.
        /// </summary>
        private string GetFriendlyClassName()
        {
            TypeInfo type = GetType().GetTypeInfo();
            return type.Name.Replace(nameof(ViewModelBase), string.Empty).Replace("ViewModel", string.Empty);
        }

        /// <summary>
        /// Flags that depend on the order alone; raised whenever Order is replaced.
        /// </summary>
        private void RaiseOrderPropertiesChanged()
        {
            this.RaisePropertyChanged(() => CanTrackOrder);
            this.RaisePropertyChanged(() => CanManualFire);
            this.RaisePropertyChanged(() => DisplayManualFireInstructions);
            this.RaisePropertyChanged(() => HasBannerMessage);
            this.RaisePropertyChanged(() => OrderNeedsOloCheckin);
        }

        /// <summary>
        /// Flags and texts that read both the order and the restaurant; raised when either one
        /// changes.
        /// </summary>
        private void RaiseOrderRestaurantPropertiesChanged()
        {
            this.RaisePropertyChanged(() => CanLeaveFeedback);
            this.RaisePropertyChanged(() => DeliveryModeSelectionDeferred);
            this.RaisePropertyChanged(() => HandoffDescription);
            this.RaisePropertyChanged(() => VendorThankYouInstruction);
        }

        /// <summary>
        /// Flags that combine sign-in state with the order; raised when Order changes or an account
        /// is created.
        /// </summary>
        private void RaiseUserLoginOrderPropertiesChanged()
        {
            this.RaisePropertyChanged(() => CanSaveAsFavorite);
            this.RaisePropertyChanged(() => CanEditCancelOrder);
        }

        private void RaiseUserLoginPropertiesChanged()
        {
            this.RaisePropertyChanged(() => CanCreateAccount);
        }

        /// <summary>
        /// Sets CurrentCommand before validating, so a failure is reported against
        /// ConvertToAccountCommand with PasswordError.
        /// </summary>
        private CommandValidationResult ValidatePassword()
        {
            CurrentCommand = ConvertToAccountCommand;

            if (!Password.IsValidPassword())
            {
                return CommandValidationLocalizedFailure("OrderDisplay_PasswordValidation_Error", PasswordError);
            }

            return CommandValidationResult.Success();
        }

        /// <summary>
        /// Fails with SaveFavoriteError when the user is not signed in or the order's Mode is not
        /// "orderahead".
        /// </summary>
        private CommandValidationResult ValidateSaveFavorite()
        {
            CurrentCommand = SaveFavoriteCommand;

            if (!CanSaveAsFavorite)
            {
                return CommandValidationLocalizedFailure("OrderDisplay_SaveFavorite_Error", SaveFavoriteError);
            }

            return CommandValidationResult.Success();
        }

        private CommandValidationResult ValidateReOrder()
        {
            CurrentCommand = ReOrderCommand;

            if (!CanReOrder)
            {
                return CommandValidationLocalizedFailure("OrderDisplay_Validation_CannotReorder", ReorderError);
            }

            return CommandValidationResult.Success();
        }

        /// <summary>
        /// MvvmCross calls this before Initialize; the stored parameters are what Initialize reads.
        /// </summary>
        public void Prepare(NavigationParametersBase parameter) => _parameters = parameter;

        /// <summary>
        /// Returns early when curbside tracking is supported and location permission is not denied.
        /// Otherwise the order's OloId is recorded as pending in StateManager, the pending flag is
        /// refreshed, and the stored most recent order is updated. For that update the flag passed
        /// is true for guests.
        /// </summary>
        public async Task AddOrderIdPendingCheckIn()
        {
            if (this.SupportsCurbside && !await this.PermissionsService.LocationPermissionIsDeniedAsync()) return;

            this.StateManager.AddOrderIdPendingCheckIn(Order.OloId);
            await UpdatePendingCheckInStatus();

            _keyValueStore.UpdateMostRecentOrder(Order, _messenger, !StateManager.IsUserLoggedIn);
        }

        /// <summary>
        /// Undoes AddOrderIdPendingCheckIn: the pending flag is recomputed and the stored most
        /// recent order is updated with the same guest flag.
        /// </summary>
        private async Task RemoveOrderIdPendingCheckIn()
        {
            StateManager.RemoveOrderIdPendingCheckIn(Order.OloId);
            await UpdatePendingCheckInStatus();
            _keyValueStore.UpdateMostRecentOrder(Order, _messenger, !StateManager.IsUserLoggedIn);
        }

        public async Task HandleCheckInStatus(bool checkInSuccessful)
        {
            // Removing the pending id first refreshes IsPendingCheckIn. The success message below
            // reads VendorThankYouInstruction, which is computed from that refreshed state.
            await RemoveOrderIdPendingCheckIn();

            var title = checkInSuccessful ? Language.GetText("Curbside_CheckIn_Title_Successful")
                        : Language.GetText("Curbside_CheckIn_Title_Unsuccessful");
            var message = checkInSuccessful ? this.VendorThankYouInstruction : Language.GetText("Curbside_CheckIn_Message_Unsuccessful");

            await _inputService.GetChoiceAsync(new DialogParameters
            {
                Title = title,
                Message = message,
                PositiveButton = Language.GetText("DefaultDialogOKText"),
            });

            // After the dialog closes, assistive technology is told the layout changed and whether
            // the thank-you message is now shown. 100 is passed along to Announcement as given.
            this._accessibilityManager.LayoutChanged();

            this._accessibilityManager.Announcement(ShowThankYou
                                                    ? Language.GetText("OrderDisplay_ADA_ThankYouMessage_Shown")
                                                    : Language.GetText("OrderDisplay_ADA_ThankYouMessage_Hidden"), 100);

            // The log category depends on whether curbside tracking is supported for this order;
            // the label records the outcome.
            var logCategory = SupportsCurbside ? "FlyBuy" : "OloCurbside";
            var logLabel = checkInSuccessful ? "Successful" : "Not Successful";

            LogEvent(logCategory, "CheckIn", logLabel);
        }

        /// <summary>
        /// Null-conditional lookups keep the context properties null while the order or restaurant
        /// is not yet loaded. When no exception is given, the message is wrapped in a new Exception
        /// so the logger always receives one.
        /// </summary>
        public void LogCurbsideErrorMessage(string errorMessage, Exception exception = null)
        {
            var logProperties = new Dictionary<string, string>()
            {
                { "Order", Order?.Id },
                { "Order Olo Id", Order?.OloId },
                { "Vendor Id", Restaurant?.Id.ToString() },
                { "Vendor External Reference", Restaurant?.ExternalReference },
            };

            Logger.Error(exception ?? new Exception(errorMessage), logProperties);
        }
    }
}
