/*
 * Shows the deliveries of one order and keeps them current. Prepare stores the order id, and
 * Initialize loads the order and its restaurant. Only after that succeeds does it start a
 * repeating timer on the main thread. Each timer tick or refresh calls Update, which fetches the
 * delivery status and merges it into CurrentDeliveries by id. It then refreshes the time-placed
 * text and stops the timer once every delivery is delivered or canceled. Timer ticks are skipped
 * while a manual refresh is flagged, and only background updates that change something trigger an
 * accessibility announcement.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Helpers;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Vendor;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.User
{
    public class DispatchSummaryViewModel : ViewModelBase, IDisposable,
        IMvxViewModel<DispatchSummaryViewModel.NavigationParameters>
    {
        public class NavigationParameters
        {
            public string OrderId { get; set; }

            public NavigationParameters() { }

            public NavigationParameters(string orderId)
            {
                OrderId = orderId;
            }
        }
        private NavigationParameters _parameters;
        /// <summary>
        /// Guards only the Add in AddNewDeliveries; lookups in the collection run without it.
        /// </summary>
        private object _lockObject = new object();

        private Timer _updateTimer;
        private string _orderId;
        /// <summary>
        /// Period between background polls; the constructor default of 30000 gives 30 seconds.
        /// </summary>
        private readonly int _updateIntervalMilliseconds;

        private readonly ISearchService _searchService;
        private readonly IThreadService _threadService;

        /// <summary>
        /// Under an English culture this gives text such as "3:05 PM, Jan 07".
        /// </summary>
        public const string DateTimeFormat = "h:mm tt, MMM dd";

        public DispatchSummaryViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ISearchService searchService, ILogger logger, IAnalyticsDispatcher analyticsEngine, IThreadService threadService, IMvxLanguageBinder languageBinder = null,int updateInterval=30000) : base(messenger, basketService, configuration, userService, logger, analyticsEngine, languageBinder)
        {
            _updateIntervalMilliseconds = updateInterval;
            _searchService = searchService;
            _threadService = threadService;
            CurrentDeliveries = new ObservableCollection<DispatchSummaryItemViewModel>();
        }

        public override bool IsLoading
        {
            get => base.IsLoading;
            protected set
            {
                // Shows or hides the indicator, with the refresh text, before the base flag is
                // stored.
                ToggleLoadingIndicator(Language.GetText(StringResources.DispatchSummary_Refresh_Loading),value);
                base.IsLoading = value;
            }
        }

        private string _timePlacedStatement;

        public string TimePlacedStatement
        {
            get { return _timePlacedStatement; }
            set { _timePlacedStatement = value;
                RaisePropertyChanged(() => TimePlacedStatement);
            }
        }

        private OrderStatus _order;

        public OrderStatus Order
        {
            get => _order;
            internal set
            {
                _order = value;
                RaisePropertyChanged(() => Order);
            }
        }

        private Restaurant _restaurant;

        public Restaurant Restaurant
        {
            get { return _restaurant; }
            private set
            {
                _restaurant = value;
                RaisePropertyChanged(() => Restaurant);
            }
        }

        private bool _refreshingDeliveryStatus;

        /// <summary>
        /// Read by the timer callback, so background polls are skipped while this is true.
        /// </summary>
        public bool RefreshingDeliveryStatus
        {
            get { return _refreshingDeliveryStatus; }
            set
            {
                ToggleLoadingIndicator(Language.GetText(StringResources.DispatchSummary_Refresh_Loading),value);
                SetProperty(ref _refreshingDeliveryStatus, value);
            }
        }

        public override async Task Initialize()
        {
            // Depends on Prepare having run first; a null _parameters throws here.
            _orderId = _parameters.OrderId;

            await SafeOperation(async () =>
            {
                Order = await UserService.GetOrder(_orderId);
                // Needs the order loaded on the line above, because the restaurant is looked up by
                // the order's VendorId.
                Restaurant = await _searchService.GetRestaurant(Order.VendorId);
            }, null, false, InitResultError, InitResultSuccess);

            await  base.Initialize();
        }

        protected override OperationResult InitResultSuccess()
        {
           // Runs only on successful initialization, so a failed load never starts polling.
           _threadService.BeginInvokeOnMainThread(InitializeBackgroundUpdates);
           return base.InitResultSuccess();
        }

        public virtual async Task Update(bool isBackgroundUpdate = false)
        {
            try
            {
                // A null status or null Deliveries leaves the list and the timer unchanged. Any
                // exception is logged and swallowed, so a failing poll does not end background
                // updates.
                var deliveryStatus = await UserService.GetDeliveryStatus(_orderId);
                if (deliveryStatus != null && deliveryStatus.Deliveries != null)
                {
                    AddNewDeliveries(deliveryStatus,isBackgroundUpdate);
                   
                    SetTimePlaced();

                    // All is true for an empty list, so a response with zero deliveries also stops
                    // polling.
                    if (deliveryStatus.Deliveries.All(delivery => delivery.Status == DeliveryState.Delivered || delivery.Status == DeliveryState.Canceled))
                        _updateTimer.Stop();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private ICommand _refreshCommand;

        public ICommand RefreshCommand =>  _refreshCommand ??
                                          (_refreshCommand = new MvxAsyncCommand(async () =>
                                          {
                                              CurrentCommand = RefreshCommand;
                                              // Calls Update(false) at once and hands the
                                              // resulting task to SafeOperation. As a foreground
                                              // update, it never makes an accessibility
                                              // announcement.
                                              await SafeOperation(Update(false), () => RefreshingDeliveryStatus);
                                          }));

        private ICommand _showInfoCommand;
        
        public ICommand ShowInfoCommand => _showInfoCommand ?? (_showInfoCommand = new MvxAsyncCommand(async () =>
        {
           await ShowPopupViewModel<VendorInfoViewModel, VendorInfoViewModel.NavigationParameters>(
                    new VendorInfoViewModel.NavigationParameters(Restaurant.Id, false));
        }));

        private ICommand _selectDeliveryCommand;
        
        public ICommand SelectDeliveryCommand => _selectDeliveryCommand ?? (_selectDeliveryCommand = new MvxAsyncCommand<DispatchSummaryItemViewModel>(async x =>
        {
            // Converts the row's one-based DeliveryIndex back to the zero-based index the status
            // screen receives.
            await NavigationService.Navigate<DispatchStatusViewModel, DispatchStatusViewModel.NavigationParameters>(new DispatchStatusViewModel.NavigationParameters(_orderId, x.DeliveryIndex - 1));
        }));

        public ObservableCollection<DispatchSummaryItemViewModel> CurrentDeliveries { get; set; }

        protected override void OnDispose()
        {
            // Stops the timer before dropping the reference so no further ticks fire.
            _updateTimer?.Stop();
            _updateTimer = null;
            base.OnDispose();
        }

        /// <summary>
        /// Merges the server's delivery list into CurrentDeliveries by id, in server order. Rows
        /// for deliveries that disappear from the response are never removed.
        /// </summary>
        private void AddNewDeliveries(DeliveryStatus deliveryStatus, bool isBackgroundUpdate)
        {
            DispatchSummaryItemViewModel viewModel = null;
            // Starts at -1 so the first increment gives index 0, the first delivery's position in
            // the response.
            int deliveryIndex = -1;
            bool updated = false;

            foreach (var delivery in deliveryStatus.Deliveries)
            {
                deliveryIndex++;

                // Matches by Id only; if an id repeats in a response, the later entries update the
                // same first-matching row.
                if (!Contains(CurrentDeliveries, delivery))
                {
                    viewModel = Mvx.IoCProvider.IoCConstruct<DispatchSummaryItemViewModel>();
                    
                    lock (_lockObject)
                    {
                        CurrentDeliveries.Add(viewModel);
                        // Any addition counts as a change, whatever the new row's status.
                        updated = true;
                    }
                }
                else
                {
                    viewModel = CurrentDeliveries.FirstOrDefault(x => AreEqual(delivery, x));
                }
                    
                // Each row ORs its own status change into updated. For example, one row moving to
                // Delivered sets the flag even when nothing was added.
                viewModel.Update(Order, delivery, deliveryIndex, ref updated);
                
                // Published for every delivery on every merge, existing ones included.
                Messenger.Publish(new DeliveryAddedMessage(this, delivery));
            }

            // Manual refreshes pass false, so the layout refresh and spoken announcement happen
            // only for timer-driven changes.
            if (isBackgroundUpdate && updated)
            {
                AccessibilityManager.LayoutChanged();
                AccessibilityManager.Announcement(Language.GetText(StringResources.DispatchSummary_Ada_OrderTrackingUpdated));
            }
        }

        private void InitializeBackgroundUpdates()
        {
            async Task UpdateCallback()
            {
               // Skips this tick rather than overlapping a manual refresh; the next tick tries
               // again.
               if(!RefreshingDeliveryStatus)
                   await BackgroundSafeOperation(Update(true),null,null);
            }

            _updateTimer = new Timer(_updateIntervalMilliseconds, UpdateCallback);
            _updateTimer.Start();
        }

        private bool Contains(IEnumerable<DispatchSummaryItemViewModel> items, Delivery delivery)
        {
            return items.Any(item => AreEqual(delivery, item));
        }
        
        private void SetTimePlaced()
        {
            // Text is left unchanged until at least one delivery exists. A null TimePlaced puts a
            // null into the format string.
            if (CurrentDeliveries.Any())
            {
                var formattedTime = Order.TimePlaced?.ToString(DateTimeFormat);
                TimePlacedStatement = string.Format(Language.GetText(StringResources.DispatchSummary_OrderPlacedDescription), formattedTime);
            }
        }

        private bool Contains(IEnumerable<Delivery> items, DispatchSummaryItemViewModel viewModel)
        {
            return items.Any(delivery => AreEqual(delivery, viewModel));
        }

        private static bool AreEqual(Delivery delivery, DispatchSummaryItemViewModel item)
        {
            // Identity is the delivery Id alone; status and other fields do not affect matching.
            return item.Id == delivery.Id;
        }

        public void Prepare(NavigationParameters parameter) => _parameters = parameter;
    }
}
