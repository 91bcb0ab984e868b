using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Vendor;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;
using Humanizer;
using Environment = AppCore.Configuration.Environment;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.User;
using AppCore.ViewModels.Annotations;

namespace AppCore.ViewModels
{
	/// <summary>
	/// Home screen view model: tracking for the latest dispatch order, check-in for pending pickup
	/// orders, the closest restaurant, location permission and deep links.
	/// </summary>
	[DoesNotRequireLoading]
	public class HomeViewModel
		: MenuViewModelBase, IMvxViewModel<HomeViewModel.NavigationParameters>
	{
		private readonly IKeyValueStore _keyValueStore;
		private readonly IEnumerable<IMenuItem> _allMenuItems;
		private readonly ILocationService _locationService;
		private readonly IPermissionsService _permissionsService;
		private readonly ISearchService _searchService;

		private DeliveryStatus _recentOrderDeliveryStatus;

		// indicates if the delivery status query failed
		private bool _deliveryStatusError = false;

		private OrderStatus _localCachedStatus;

		private Restaurant _closestLocation;
		private int _currentPendingFireCount = 0;

		private IMvxCommand _startLocationServiceCommand;

		public HomeViewModel(
			IMvxMessenger messenger,
			IBasketService basketService,
			IAppConfiguration configuration,
			IUserService userService,
			IKeyValueStore keyValueStore,
			ILogger logger,
			IAnalyticsDispatcher analyticsEngine,
			ILocationService locationService,
			ISearchService searchService,
			IPermissionsService permissionsService,
			IStateManager stateManager)
			: base(
				  messenger,
				  basketService,
				  configuration,
				  userService,
				  logger,
				  analyticsEngine,
				  keyValueStore,
				  stateManager)
		{
			_locationService = locationService;
			_permissionsService = permissionsService;
			_searchService = searchService;
			_keyValueStore = keyValueStore;
			// The two built-in items come before the configured HomeMenuItems; Union also drops
			// configured items equal to them.
			_allMenuItems = new List<IMenuItem>{
				new ViewModelAsyncCommandMenuItem(
					GetMostRecentOrder,
					() => Language.GetText("Home_TrackOrder"),
					() => GetMostRecentOrder().VendorName,
					"home_checkin.png",
					() => {
						// we only show the My Order button when displaying the dispatch
						OrderStatus order = GetMostRecentOrder();
						// Only dispatch orders have deliveries to track, so other handoff modes
						// never show this item.
						if (order == null || order.DeliveryMode != "dispatch")
							return false;

						// if we couldn't query the server to get the current status, just
						// check if the order status is "in progress" and hide the button if it is
						if (_deliveryStatusError)
							return order.Status == "in progress" || order.Status == "transmitting";
						
						// if we were able to query the delivery status from the server, only
						// hide the button once all of the deliveries of the order have been
						// set to 'delivered'
						return !AreAllDeliveredOrCanceled;
					},
					new MvxAsyncCommand(async () => {
						OrderStatus order = GetMostRecentOrder();
						if (order == null)
							return;

						await NavigationService.Navigate<DispatchSummaryViewModel, DispatchSummaryViewModel.NavigationParameters>(
							new DispatchSummaryViewModel.NavigationParameters(order.Id));
					})),
					new ViewModelAsyncCommandMenuItem(
					GetMostRecentOrder,
					() => {
						string title = Language.GetText("Home_PendingOrder");
						// Pluralize is applied only when more than one order is pending, e.g. a
						// count of 2 gives the plural title and 1 keeps the singular.
						if (_currentPendingFireCount > 1)
							title = title.Pluralize(true);
						return title;
					},
					() => {
						// show the orderId and time for when that order was placed
						OrderStatus order = GetMostRecentOrder();
						// This reads order without a null check, so it relies on the visibility
						// check below having already returned false when there is no recent order.
						string desc = order.VendorName;
						if(order.TimePlaced.HasValue) {
							desc += " - " + order.TimePlaced.Value.ToString("h:mm tt");
						}
						return desc;
					},
					"home_checkin.png",
					() => {
						OrderStatus recentOrder = GetMostRecentOrder();
						if(recentOrder == null)
							return false;

						// Shown only while at least one pending order was counted by
						// UpdateMostRecentOrder.
						return _currentPendingFireCount >= 1;
					},
					new MvxAsyncCommand(async () => {
						OrderStatus order = GetMostRecentOrder();
						if(order == null)
							return;

						// With exactly one pending order the user goes straight to it; with more,
						// the list is filtered by the state of the shown order.
						if(_currentPendingFireCount == 1) {
							// send user to the order details screen that handles the checkin
							await NavigationService.Navigate<OrderDetailsViewModel, OrderDetailsViewModel.NavigationParameters>(
								new OrderDetailsViewModel.NavigationParameters(order.Id));
						} else if(order.Status == OrderState.PendingManualFire) {
							// this order is waiting to be fired manually
							await NavigationService.Navigate<RecentOrdersViewModel, RecentOrdersViewModel.NavigationParameters>(
								new RecentOrdersViewModel.NavigationParameters(
									shouldFilter: true,
									filterState: OrderState.PendingManualFire,
									filterByPendingCheckIn: false)
							);
						} else {
							// this is an in progress curbside order that still needs a check-in
							await NavigationService.Navigate<RecentOrdersViewModel, RecentOrdersViewModel.NavigationParameters>(
								new RecentOrdersViewModel.NavigationParameters(
									shouldFilter: true,
									filterState: OrderState.InProgress,
									filterByPendingCheckIn: true)
							);
						}
					})),

			}.Union(Configuration.HomeMenuItems);
		}

		public bool LocationTracksInBackground => _locationService != null && _locationService.TracksInBackground;

		/// <summary>
		/// Fills ClosestLocation right away when a position is known, otherwise waits for the first
		/// location change.
		/// </summary>
		public override Task Initialize()
		{
			// preloads/caches the brand
			Task.Run(async () => await _searchService.GetBrand());

			ClosestLocation = null;
			if (_locationService.CurrentLocation != null)
			{
				UpdateClosestLocation();
			}
			else
				_locationService.CurrentLocationChanged += OnCurrentLocationChanged;

			return base.Initialize();
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();
			// Delivery status runs first because it can rewrite the stored most recent order that
			// the pending-order refresh falls back to.
			Task.Run(async () =>
			{
				await UpdateDeliveryStatus();
				await UpdateMostRecentOrder();
			});
		}

		public void Prepare(NavigationParameters parameters)
		{ }

		protected override void OnDispose()
		{
			if (_locationService != null)
				_locationService.CurrentLocationChanged -= OnCurrentLocationChanged;
			base.OnDispose();
		}

		private void OnCurrentLocationChanged(object sender, EventArgs e)
		{
			UpdateClosestLocation();
		}

		/// <summary>
		/// True when there is no status or no deliveries, so a finished order whose deliveries
		/// became null counts as done.
		/// </summary>
		private bool AreAllDeliveredOrCanceled
		{
			get
			{
				// go through all of the deliveries for the order to check if all of
				// them have Deliveries, this is include Canceled

				// NOTE when there are no Deliveries, we probably still want to show
				// the 'My Order' button because once the order is set to 'delivered'
				// the Deliveries will be set to null

				return (_recentOrderDeliveryStatus == null || _recentOrderDeliveryStatus.Deliveries == null ||
				   _recentOrderDeliveryStatus.Deliveries.All(delivery => delivery.Status.IsUndeliverable()));
			}
		}

		/// <summary>
		/// Picks the order shown on the home screen and the pending count, in priority order:
		/// pending curbside check-in, then pending manual fire, then (FlyBuy with location denied)
		/// in-progress orders awaiting check-in, else the newest order.
		/// </summary>
		protected override async Task UpdateMostRecentOrder()
		{
		   await SafeOperation(async () => {
			   var recentOrders = await UserService.ListRecentOrders();

			   // if orders were returned from the server, we update 
			   // the current pending fire count

			   // otherwise we reference the locally cached order
			   if (recentOrders != null) {
				   OrderStatus mostRecentOrder = null;
				   // Reset before each refresh so a count from a previous call never carries over.
				   _currentPendingFireCount = 0;

                   // These queries are deferred, so each IsNullOrEmpty, Count and FirstOrDefault
                   // runs them again over recentOrders.
                   var recentOrdersPendingOloCurbsideCheckin = recentOrders.Where(x => x.PendingOloCheckin());
                   var recentOrdersPendingManualFire = recentOrders.Where(x => x.Status == OrderState.PendingManualFire);
                   
				   if (!recentOrdersPendingOloCurbsideCheckin.IsNullOrEmpty()) {
                       _currentPendingFireCount = recentOrdersPendingOloCurbsideCheckin.Count();
                       mostRecentOrder = recentOrdersPendingOloCurbsideCheckin.FirstOrDefault();

                   } else if (!recentOrdersPendingManualFire.IsNullOrEmpty()) {
                       _currentPendingFireCount = recentOrdersPendingManualFire.Count();
                       mostRecentOrder = recentOrdersPendingManualFire.FirstOrDefault();
                   } else {

					   var isFlybuyMode = Configuration.CurbsideTrackingProvider == CurbsideTrackingProvider.FlyBuy;
					   // Check-in is tracked locally only when FlyBuy cannot use location, so only
					   // then are orders in StateManager.OrderIdsPendingCheckIn counted.
					   if (isFlybuyMode && await PermissionsService.LocationPermissionIsDeniedAsync())
					   {
						   var recentOrdersPendingCheckIn = recentOrders.Where(order =>
					   StateManager.OrderIdsPendingCheckIn.Contains(order.OloId)
					   && order.Status == OrderState.InProgress
					   && Configuration.CurbsideSupportedHandoffModes.Contains(order.DeliveryMode)
					   );

						   if (!recentOrdersPendingCheckIn.IsNullOrEmpty())
						   {
							   _currentPendingFireCount = recentOrdersPendingCheckIn.Count();
							   mostRecentOrder = recentOrdersPendingCheckIn.FirstOrDefault();
						   }
					   }
				   }

				   // if we didn't find a pending fire order, we are going to just show the most recent
				   // order from the endpoint

				   // we only show the most recent order anyway, the current pending fire
				   // logic just handles if there's more than one...
				   if (mostRecentOrder == null) {
					   // Null when the server returned an empty list, which then clears the cache
					   // and the stored order.
					   mostRecentOrder = recentOrders.FirstOrDefault();
				   }

				   // Overwrites the cache so GetMostRecentOrder returns this result instead of the
				   // stored one.
				   _localCachedStatus = mostRecentOrder;

				   // Persists the chosen order so the fallback below has something when the server
				   // call returns null.
				   _keyValueStore.UpdateMostRecentOrder(mostRecentOrder, Messenger, false);
			   } else { 
				   // the recent orders didn't return for some reason, so we need to  
				   // check if the locally cached recent order was pending fire
				   var recentOrder = _keyValueStore.GetMostRecentOrder();

				   if (recentOrder != null && (
					   // was the pending fire order
					   recentOrder.Status == OrderState.PendingManualFire || recentOrder.PendingOloCheckin() || 
					   // it was in progress, but we removed it from server
					   (Configuration.CurbsideTrackingProvider == CurbsideTrackingProvider.FlyBuy
					    && recentOrder.Status == OrderState.InProgress
					    && await GetPendingCheckInStatusForOrderAsync(recentOrder)))) {

					   // Only the stored order is known here, so at most one pending order can be
					   // counted.
					   _currentPendingFireCount = 1;
					   _localCachedStatus = recentOrder;
				   } else {
					   // we used the set it to the most recent order, but that
					   // was confusing because you wouldn't get the order view
					   // on a tap - as you'd expect because it is a "pending" order
					   // tap.

					   _currentPendingFireCount = 0;
				   }
			   }
		   });
		}
		
		/// <summary>
		/// Unsubscribes first, so only one location update ever triggers a lookup; a call from
		/// Initialize that never subscribed makes this a no-op.
		/// </summary>
		private async Task UpdateClosestLocation()
		{
			// Callers do not await this method, so the search runs in the background.
			_locationService.CurrentLocationChanged -= OnCurrentLocationChanged;

			await SafeOperation(Task.Run(async () => {
				var position = _locationService.CurrentLocation.Coordinates;
				
				var restaurants = await _searchService.GetRestaurantsNear(position.Latitude, position.Longitude);

				if (restaurants == null || !restaurants.Any())
					ClosestLocation = null;
				else
					ClosestLocation = restaurants
					.OrderBy(restaurant => restaurant.Distance)
					.First();
			}), null, true);
		}

		// NOTE this has no error handling, meaning if the deliveryStatus
		// comes back as null, then we are never going to remove it from the home screen
		private async Task UpdateDeliveryStatus()
		{
			// Cleared up front so an early return never leaves status from a previous order.
			_recentOrderDeliveryStatus = null;
			_deliveryStatusError = false;

			// Reads the store directly, not the cache, so it reflects the last persisted order.
			var recentOrder = _keyValueStore.GetMostRecentOrder();
			// we only need the delivery status on the most recent order
			if (recentOrder == null || recentOrder.DeliveryMode != "dispatch")
				return;

			_recentOrderDeliveryStatus = await UserService.GetDeliveryStatus(recentOrder.Id);

			// if we couldn't get the delivery deliveries, we probably don't have a
			// delivery driver for tracking, which means the above request was not
			// returned or the deliveries sent back were null..
			_deliveryStatusError = (
				_recentOrderDeliveryStatus == null || _recentOrderDeliveryStatus.Deliveries.IsNullOrEmpty());

			// we didn't have the order information to make a decision, so we need to
			// send our best shot to the server
			if (_deliveryStatusError)
				_keyValueStore.UpdateMostRecentOrder(
					await UserService.GetOrder(recentOrder.Id), Messenger, false);
			else
				// refresh the visible menu items so the home screen reflects the delivery status
				UpdateVisibleMenuItems(false);
		}

		#region ViewModelProperties

		public Restaurant ClosestLocation
		{
			get { return _closestLocation; }
			private set
			{
				_closestLocation = value;
				RaisePropertyChanged(() => ClosestLocation);
			}
		}

		#endregion

		#region Commands

		/// <summary>
		/// Created once and cached, which lets the finished message below reference this same
		/// instance.
		/// </summary>
		public IMvxCommand StartLocationServiceCommand => _startLocationServiceCommand ?? (_startLocationServiceCommand = new MvxAsyncCommand<bool>(
				async (bool checkCurrentPermission) => {

					// This operation happens when app startup/resume and also when home screen is going back from some other screens

					if (checkCurrentPermission) {
						// If asked to check current permission, that means we just need to start only if permission is already granted
						if (await _permissionsService.LocationPermissionIsGrantedAsync()
						    && !_locationService.LocationServiceStarted) {
							// We dont mind starting location service again if its already running -- however it could cause issue, depending on implimentation of location service.
							// For example : calling Start() on an already started network location service locks screen with a error dialog.
							LogEvent("PermissionService-Location", "PermissionGranted", "HomeView");
							await _locationService.Start();
						}
						return;
                        
					}
					
					
					// Ask for location permissions if not already granted.
					bool granted = await _permissionsService.RequestPermissionAsync(PermissionsHolder.LocationAlways.Value);
					// If "always" is refused, "when in use" is enough to start location.
					if (!granted) {
						granted = await _permissionsService.PermissionGrantedAsync(PermissionsHolder.LocationWhenInUse.Value);
					}
					if (granted) {
						// Usually this location service would have been already started by the mobile app at left side menu viewmodel -- But this makes sure its running.
						LogEvent("PermissionService-Location", "PermissionGranted", "HomeView");
						await _locationService.Start();
					} 
					
					// Published whether or not permission was granted, so listeners learn the
					// prompt has ended.
					CurrentCommand = StartLocationServiceCommand;
					PublishCommandFinishedMessage();
				}));

		/// <summary>
		/// Does nothing when no deep link is stored; a non-empty value that is not an absolute URI
		/// makes the Uri constructor throw.
		/// </summary>
		public IMvxCommand HandleDeepLinkCommand =>
			new MvxAsyncCommand(async () =>
			{
				string deepLinkUrl = StateManager.DeepLinkUrl;

				if (string.IsNullOrEmpty(deepLinkUrl))
					return;

				var uri = new Uri(deepLinkUrl);
				await UrlProcessor.ProcessCurbsideUrl(this, uri);
			});

		public ICommand ShowClosestLocationCommand
		{
			get
			{
				return new MvxAsyncCommand(async () =>
				{
					if (ClosestLocation == null)
						return;

					// The previous basket and handoff details are cleared before a new order
					// starts at this restaurant.
					BasketService.CloseBasket();
					StateManager.CurrentHandoffSelection.ResetDetails();

					// Online ordering takes precedence, then the national menu, then info only.
					if (ClosestLocation.SupportsOnlineOrdering)
						await NavigationService.Navigate<OrderSetupViewModel, OrderSetupViewModel.NavigationParameters>(
							OrderSetupViewModel.NavigationParameters.CreateOrderSetup(OrderMode.OrderAhead, ClosestLocation.Id));
					else if (ClosestLocation.SupportsNationalMenu)
						await NavigationService.Navigate<VendorMenuViewModel, VendorMenuViewModel.NavigationParameters>(
							new VendorMenuViewModel.NavigationParameters(ClosestLocation.Id));
					else
						await NavigationService.Navigate<VendorInfoViewModel, VendorInfoViewModel.NavigationParameters>(
							new VendorInfoViewModel.NavigationParameters(ClosestLocation.Id, displayShowMenuItem: false));
				});
			}
		}

		public IMvxAsyncCommand ShowSideMenuCommand => new MvxAsyncCommand(async () =>
		{
			await NavigationService.Navigate<MainMenuViewModel>();
		});

		#endregion

		protected override IEnumerable<IMenuItem> AllMenuItems
		{
			get { return _allMenuItems; }
		}

		/// <summary>
		/// Lazily loads the stored order once; later calls return the cache until
		/// UpdateMostRecentOrder replaces it.
		/// </summary>
		private OrderStatus GetMostRecentOrder()
		{
			if (_localCachedStatus != null)
				return _localCachedStatus;

			return _localCachedStatus = _keyValueStore.GetMostRecentOrder();
		}

		#region NavigationParameters

		public class NavigationParameters
		{
			public NavigationParameters()
			{ }
		}

		#endregion
	}
}
