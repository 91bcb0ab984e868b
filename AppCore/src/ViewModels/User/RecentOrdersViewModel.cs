/*
 * Shows the signed-in user's recent orders and lets them open an order's details or manually fire
 * an order that is waiting for it. Navigation parameters arrive through Prepare, which MvvmCross
 * calls before Initialize, so Initialize can use them to filter the list fetched from the user
 * service. The manual-fire command looks up the order's vendor through the search service and then
 * starts the fire. While it runs, IsManuallyFiringOrder drives both the loading indicator and the
 * command's enabled state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MibeRex.Entities;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.ViewModels;

namespace AppCore.ViewModels.User
{
    [UserRequired]
    public class RecentOrdersViewModel : ViewModelBase, IMvxViewModel<RecentOrdersViewModel.NavigationParameters>
    {
        /// <summary>
        /// Stays null when the view model is opened without parameters; Initialize then shows every
        /// recent order unfiltered.
        /// </summary>
        private NavigationParameters _parameters;
    
        private readonly ISearchService _searchService;

        private IList<OrderStatus> _recentOrders;
        public IList<OrderStatus> RecentOrders
        {
            get { return _recentOrders; }
            set { _recentOrders = value; RaisePropertyChanged(() => RecentOrders); }
        }

        /// <summary>
        /// Built on first access and then reused, so its can-execute state is tracked on one
        /// instance.
        /// </summary>
        private IMvxAsyncCommand<OrderStatus> _manualFireOrderCommand;

        public RecentOrdersViewModel(IMvxMessenger messenger,
            IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger,
            IAnalyticsDispatcher analyticsEngine, ISearchService searchService) 
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _searchService = searchService;
        }

        public override async Task Initialize()
        {
            // Runs the fetch and filter inside Task.Run, so RecentOrders is assigned and its
            // change is raised from the background task; InitResultError and InitResultSuccess
            // report the outcome.
            await SafeOperation(Task.Run(async () =>
            {
                var recentOrders = await UserService.ListRecentOrders();
                // Example: parameters (true, some state) keep only orders in that state; adding
                // filterByPendingCheckIn = true also drops any order whose OloId is not in
                // StateManager.OrderIdsPendingCheckIn.
                if (_parameters != null && _parameters.ShouldFilter)
                {
                    if (_parameters.FilterByPendingCheckIn)
                    {
                        RecentOrders = recentOrders.Where((x) => x.Status == _parameters.FilterState && StateManager.OrderIdsPendingCheckIn.Contains(x.OloId)).ToList();
                    }
                    else
                    {
                        RecentOrders = recentOrders.Where((x) => x.Status == _parameters.FilterState).ToList();
                    }
                }
                else
                {
                    RecentOrders = recentOrders.ToList();
                }
            }),
            errorHandler: InitResultError,
            onSuccess: InitResultSuccess);

            await base.Initialize();
        }

        /// <summary>
        /// Creates a new command on each read and opens the details screen for the tapped order by
        /// its Id.
        /// </summary>
        public IMvxAsyncCommand<OrderStatus> SelectOrderCommand
        {
            get
            {
                return new MvxAsyncCommand<OrderStatus>(
                    async (order) => await NavigationService.Navigate<OrderDetailsViewModel, OrderDetailsViewModel.NavigationParameters>(new OrderDetailsViewModel.NavigationParameters(order.Id)));
            }
        }

        /// <summary>
        /// Can execute only when no fire is in progress and the order is non-null with status
        /// "pending manual fire".
        /// </summary>
        public IMvxAsyncCommand<OrderStatus> ManualFireOrderCommand =>
            _manualFireOrderCommand ?? (_manualFireOrderCommand = new MvxAsyncCommand<OrderStatus>(
                async (order) =>
                {
                    // The result starts as NoMessage and the operation overwrites it;
                    // RetrieveResult reads the variable when it is called, so the success callback
                    // reports what BeginManualFireOrder returned.
                    var result = OperationResult.NoMessage();
                    OperationResult RetrieveResult() => result;

                    await SafeOperation(
                        async () =>
                        {
                            // The vendor is fetched first because BeginManualFireOrder needs both
                            // the order and its restaurant.
                            var vendor = await _searchService.GetRestaurant(order.VendorId);
                            result = await BeginManualFireOrder(order, vendor);
                        },
                        () => IsManuallyFiringOrder,
                        onSuccess: RetrieveResult);
                },
                (order) => !IsManuallyFiringOrder && order != null && order.Status == "pending manual fire"));

        private bool _isManuallyFiringOrder;
        public bool IsManuallyFiringOrder
        {
            get { return _isManuallyFiringOrder; }
            set
            {
                // Shows or hides the sending message before the value is stored and change
                // notification is raised.
                ToggleLoadingIndicator(Language.GetText("ManualFire_SendingMessage"), value);
                SetProperty(ref _isManuallyFiringOrder, value);
            }
        }

        public void Prepare(NavigationParameters parameter) => _parameters = parameter;

        public class NavigationParameters
        {
            public bool ShouldFilter { get; private set; }
            public OrderState FilterState { get; private set; }
            
            public bool FilterByPendingCheckIn { get; private set; }

            public NavigationParameters()
            {
                ShouldFilter = false;
            }

            /// <summary>
            /// filterByPendingCheckIn defaults to false, so callers that pass only a state get a
            /// plain status filter.
            /// </summary>
            public NavigationParameters(bool shouldFilter, OrderState filterState, bool filterByPendingCheckIn = false)
            {
                ShouldFilter = shouldFilter;
                FilterState = filterState;
                FilterByPendingCheckIn = filterByPendingCheckIn;
            }
        }
    }
}
