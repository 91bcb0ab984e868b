/*
 * Tracks the dispatch status of one delivery within an order, chosen by the order id and delivery
 * index from the navigation parameters. Initialize loads the order, then fetches the delivery
 * status and the vendor's restaurant concurrently, and then starts a polling loop. The loop
 * refreshes the status every _updateIntervalMilliseconds while BackgroundUpdatesEnabled is true.
 * That same flag switches the call-to-action button between refreshing the status and calling the
 * store. It is cleared when the delivery becomes undeliverable or when the view model is disposed.
 * A canceled status sets IsCanceled but does not replace an already shown delivery.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Vendor;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.PhoneCall;
using MvvmCross.ViewModels;
using MibeRex.Entities;
using System.Windows.Input;

namespace AppCore.ViewModels.User
{
    public class DispatchStatusViewModel : ViewModelBase, IMvxViewModel<DispatchStatusViewModel.NavigationParameters>
    {
        public class NavigationParameters
        {
            public string OrderId { get; set; }
            public int DeliveryIndex { get; set; }
            public NavigationParameters() { }
            public NavigationParameters(string orderId, int deliveryIndex)
            {
                OrderId = orderId;
                DeliveryIndex = deliveryIndex;
            }
        }

        /// <summary>
        /// Polling period, 30000 ms by default. It is internal so code elsewhere in the assembly
        /// can change it.
        /// </summary>
        internal int _updateIntervalMilliseconds = 30000;

        /// <summary>
        /// Position in the Deliveries list returned by GetDeliveryStatus. An out-of-range value
        /// yields a null delivery.
        /// </summary>
        internal int _deliveryIndex;
        private NavigationParameters _parameters;
        private string _orderId;
        private readonly ISearchService _searchService;
        private readonly IMvxPhoneCallTask _phoneCallTask;

        private Delivery _delivery;
        private OrderStatus _order;
        private Restaurant _restaurant;
        private bool _isCanceled;
        private bool _dispatchStatusUpdated;
        private bool _deliveryStatusUpdateInProgress;
        private bool _initializingInProgress;
        private bool _backgroundUpdatesEnabled;
        private ICommand _updateStatusCommand;
        private string _callToActionCommandTitle;
        private ICommand _callToActionCommand;
        private ICommand _callLocationCommand;
        private ICommand _showInfoCommand;

        public DispatchStatusViewModel(IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            IMvxPhoneCallTask phoneCallTask,
            ISearchService searchService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IMvxLanguageBinder languageBinder = null)
                      : base(messenger, basketService, configuration, userService, logger, analyticsEngine, languageBinder)
        {
            _searchService = searchService;
            _phoneCallTask = phoneCallTask;
        }

        public Delivery Delivery
        {
            get => _delivery;
            internal set
            {
                _delivery = value;
                RaisePropertyChanged(() => Delivery);
            }
        }

        public OrderStatus Order
        {
            get => _order;
            internal set
            {
                _order = value;
                RaisePropertyChanged(() => Order);
            }
        }

        public Restaurant Restaurant
        {
            get => _restaurant;
            private set
            {
                _restaurant = value;
                RaisePropertyChanged(() => Restaurant);
            }
        }

        public bool IsCanceled
        {
            get => _isCanceled;
            internal set
            {
                _isCanceled = value;
                RaisePropertyChanged(() => IsCanceled);
            }
        }

        public bool DispatchStatusUpdated
        {
            get => _dispatchStatusUpdated;
            private set
            {
                _dispatchStatusUpdated = value;
                RaisePropertyChanged(() => DispatchStatusUpdated);
            }
        }

        /// <summary>
        /// Besides storing the value, this toggles the loading indicator. It is passed as the busy
        /// flag for manual refreshes and checked by the poll loop to avoid overlapping updates.
        /// </summary>
        public bool DeliveryStatusUpdateInProgress
        {
            get => _deliveryStatusUpdateInProgress;
            set
            {
                ToggleLoadingIndicator(Language.GetText("DispatchStatus_DeliveryStatusUpdateInProgress_Loading"), value);
                SetProperty(ref _deliveryStatusUpdateInProgress, value);
            }
        }

        public bool InitializingInProgress
        {
            get => _initializingInProgress;
            set
            {
                _initializingInProgress = value;
                RaisePropertyChanged(() => InitializingInProgress);
            }
        }

        /// <summary>
        /// Also the poll loop's run condition. When it is off, the call-to-action becomes calling
        /// the store; when it is on, it becomes refreshing the status.
        /// </summary>
        public bool BackgroundUpdatesEnabled
        {
            get => _backgroundUpdatesEnabled;
            set
            {
                _backgroundUpdatesEnabled = value;
                RaisePropertyChanged(() => BackgroundUpdatesEnabled);
                if (!value)
                {
                    CallToActionCommandTitle = Language.GetText("DispatchStatus_CommandTitle_CallStore");
                    CallToActionCommand = CallLocationCommand;
                }
                else
                {
                    CallToActionCommandTitle = Language.GetText("DispatchStatus_CommandTitle_RefreshDeliveryStatus");
                    CallToActionCommand = UpdateStatusCommand;
                }
            }
        }

        /// <summary>
        /// Shows the initializing text in the loading indicator whenever the base loading state
        /// changes.
        /// </summary>
        public override bool IsLoading
        {
            get => base.IsLoading;
            protected set
            {
                ToggleLoadingIndicator(Language.GetText("DispatchStatus_InitializingInProgress_Loading"), value);
                base.IsLoading = value;
            }
        }

        public override async Task Initialize()
        {
            // _parameters comes from Prepare, which must therefore run before Initialize.
            _orderId = _parameters.OrderId;
            _deliveryIndex = _parameters.DeliveryIndex;
            await SafeOperation(Task.Run(async () =>
            {
                // The order has to load first because the restaurant lookup needs its VendorId.
                Order = await UserService.GetOrder(_orderId);
                // Both tasks are started before either is awaited, so they run concurrently.
                // Awaiting restaurantTask afterwards only reads its completed result.
                var updateDeliveryStatusTask = UpdateDeliveryStatus();
                var restaurantTask = _searchService.GetRestaurant(Order.VendorId);
                await Task.WhenAll(updateDeliveryStatusTask, restaurantTask);
                Restaurant = await restaurantTask;
                // Started after the first status is known, so an already undeliverable delivery
                // never starts polling.
                InitializeBackgroundUpdates();
            }), null, false, InitResultError, InitResultSuccess);

            await base.Initialize();
        }

        public ICommand UpdateStatusCommand => _updateStatusCommand ?? (_updateStatusCommand = new MvxAsyncCommand(() =>
        {
            CurrentCommand = UpdateStatusCommand;
            // Uses DeliveryStatusUpdateInProgress as the busy flag, which both shows the indicator
            // and makes the poll loop skip a tick.
            return SafeOperation(() => UpdateDeliveryStatus(), () => DeliveryStatusUpdateInProgress);
        }));

        public string CallToActionCommandTitle
        {
            get => _callToActionCommandTitle;
            set => SetProperty(ref _callToActionCommandTitle, value);
        }

        public ICommand CallToActionCommand
        {
            get => _callToActionCommand;
            set => SetProperty(ref _callToActionCommand, value);
        }

        public ICommand CallLocationCommand => _callLocationCommand ?? (_callLocationCommand = new MvxCommand(() =>
        {
            // Requires Restaurant to be loaded. The stored telephone is passed through
            // CleanPhoneNumber before dialing.
            _phoneCallTask.MakePhoneCall(Restaurant.Name, Restaurant.Telephone.CleanPhoneNumber());
            LogEvent("Location", "Call", $"Restaurant Id: {Restaurant.Id}, Restaurant Name: {Restaurant.Name}");
        }));

        public ICommand ShowInfoCommand => _showInfoCommand ?? (_showInfoCommand = new MvxAsyncCommand(async () =>
        {
            await ShowPopupViewModel<VendorInfoViewModel, VendorInfoViewModel.NavigationParameters>(new VendorInfoViewModel.NavigationParameters(Restaurant.Id, false));
        }));

        private void InitializeBackgroundUpdates()
        {
            // Returns before BackgroundUpdatesEnabled is set, so the setter's call-to-action
            // switch is not run here.
            if (Delivery != null && Delivery.Status.IsUndeliverable())
                return;

            BackgroundUpdatesEnabled = true;

            // The loop is not awaited. It waits first, so the first background refresh comes one
            // interval after start. It re-checks the flag after the delay because dispose or an
            // undeliverable status may have cleared it during the wait.
            Task.Run(async () =>
            {
                while (BackgroundUpdatesEnabled)
                {
                    await Task.Delay(_updateIntervalMilliseconds);
                    if (BackgroundUpdatesEnabled && !DeliveryStatusUpdateInProgress)
                        await BackgroundSafeOperation(UpdateDeliveryStatus(true));
                }
            });
        }

        private async Task UpdateDeliveryStatus(bool isBackgroundUpdate = false)
        {
            // ElementAtOrDefault yields null when _deliveryIndex is past the end of the list.
            var delivery = (await UserService.GetDeliveryStatus(_orderId)).Deliveries.ElementAtOrDefault(_deliveryIndex);

            if (delivery != null)
            {
                // IsCanceled is only ever set to true here, never reset.
                if (delivery.Status == "canceled") IsCanceled = true;
                // Stopping polling also switches the call-to-action to calling the store.
                if (delivery.Status.IsUndeliverable()) BackgroundUpdatesEnabled = false;
            }

            // Compares against the previous Delivery before it is replaced, so the accessibility
            // announcement fires only when a background poll sees a changed status.
            if (isBackgroundUpdate && Delivery?.Status != delivery?.Status)
            {
                AccessibilityManager.LayoutChanged();
                AccessibilityManager.Announcement(Language.GetText("DispatchStatus_Ada_DeliveryStatusUpdated"), 100);
            }

            // A canceled result does not overwrite a delivery already shown, so the last
            // pre-cancel details stay visible with IsCanceled set. A null result or a first load
            // is always stored.
            if (delivery == null || Delivery == null || delivery.Status != "canceled")
                Delivery = delivery;

            // Set to true after every completed update, including one that found no delivery.
            DispatchStatusUpdated = true;
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Clearing the flag ends the poll loop at its next check, after the current delay
            // finishes.
            BackgroundUpdatesEnabled = false;
        }

        /// <summary>
        /// Stores the parameters that Initialize reads.
        /// </summary>
        public void Prepare(NavigationParameters parameter) => _parameters = parameter;
    }
}
