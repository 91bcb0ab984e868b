/*
 * Backs a location picker: it runs a first search on start-up (by cached handoff zip code, by
 * current device location, or deferred until a location arrives) and also searches on command by
 * typed address, by a "vendor:" slug, or by location. Results are wrapped as BindableRestaurant
 * and sorted, then passed through the OnRestaurantsSet hook. The PropertyChanged handler turns
 * each new Restaurants value into a set of FilterOptions, and each new FilterOptions value into
 * FilteredRestaurants. A tapped restaurant is checked by ValidateRestaurantSelection and handed to
 * the derived class through OnValidRestaurantSelected. Messenger subscriptions and the
 * location-changed handler are released in OnDispose.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;

using AppCore.Services;
using AppCore.Configuration;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Adapters;
using AppCore.Messaging.Messages;
using AppCore.Extensions;

using MibeRex.Entities;

using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.Location;
using AppCore.Logging;

namespace AppCore.ViewModels.Vendor
{
    /// <summary>
    /// This abstract view model is base view model for location finding.
    /// It exposes properties of and handles search logic that most vendor pickers could use
    /// </summary>
    public abstract class FindLocationsViewModelBase : ViewModelBase
    {
        #region State
        // Tokens
        private readonly string VendorSlugSecret = "vendor:";
        
        // Services
        private readonly ISearchService _searchService;
        /// <summary>
        /// Supplies CurrentLocation for both the initial search and the location command, and
        /// raises CurrentLocationChanged when the first search has to wait.
        /// </summary>
        private readonly ILocationService _locationService;
        /// <summary>
        /// Turns typed address text into coordinates; when it fails, SearchByAddress falls back to
        /// a text-based search.
        /// </summary>
        private readonly IGeocoder _geocoder;

        // Subscription Tokens
        private MvxSubscriptionToken _favoriteLocationToken;
        /// <summary>
        /// Kept in a field because an MvvmCross messenger subscription lives only as long as its
        /// token is referenced; it is set only while the view is visible.
        /// </summary>
        private MvxSubscriptionToken _vendorInfoToken;

        LocationViewType _locationViewType;

        #endregion

        #region Constructors
        /// <summary>
        /// Subscribes to favourite changes for the whole lifetime of the view model and hooks its
        /// own PropertyChanged so that filter recomputation follows property updates.
        /// </summary>
        protected FindLocationsViewModelBase(IMvxMessenger messenger, IBasketService basketService, ISearchService searchService, IAppConfiguration configuration, IUserService userService, ILocationService locationService, ILogger logger, IAnalyticsDispatcher analyticsEngine, IGeocoder geocoder) : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _searchService = searchService;
            _locationService = locationService;
            _geocoder = geocoder;

            _favoriteLocationToken = Messenger.Subscribe<FavoriteLocationChangedMessage>(msg =>
            {
                // Only restaurants currently in FilteredRestaurants are updated; see
                // UpdateFavoriteLocation.
                UpdateFavoriteLocation(msg.Restaurant);
            });

            _locationViewType = LocationViewType.List;
            // This wiring drives the chain Restaurants → UpdateFilterOptions → FilterOptions →
            // UpdateFilteredRestaurants.
            PropertyChanged += OnPropertyChanged;
        }
        #endregion

        #region Properties
        public LocationViewType LocationViewType
        {
            get
            {
                return _locationViewType;
            }
            set
            {
                _locationViewType = value;
                // IsListVisible and IsMapVisible are derived from this value, so bindings to them
                // are notified here as well.
                RaisePropertyChanged(() => LocationViewType);

                RaisePropertyChanged(() => IsListVisible);
                RaisePropertyChanged(() => IsMapVisible);
            }
        }

        public bool IsListVisible
        {
            get
            {
                return LocationViewType == LocationViewType.List;
            }
        }

        public bool IsMapVisible
        {
            get
            {
                return LocationViewType == LocationViewType.Map;
            }
        }

        public ICommand SetLocationViewTypeCommand
        {
            get
            {
                // A new command is built on every get; it just assigns the chosen view type, which
                // raises the three notifications above.
                return new MvxCommand<LocationViewType>((locationView) => LocationViewType = locationView);
            }
        }

        /// <summary>
        /// Implemented by derived pickers to control their own UI and whether the first search uses
        /// the cached handoff address.
        /// </summary>
        public abstract bool HideSearch { get; }
        public abstract bool SearchByCachedAddress { get; }

        private void UpdateFavoriteLocation(BindableRestaurant restaurant)
        {
            // Matches by Id, so the message may carry a different instance than the one displayed.
            var location = FilteredRestaurants?.FirstOrDefault(r => r.Id == restaurant.Id);
            if (location == null) return;

            location.IsFavorite = restaurant.IsFavorite;

            // Re-raised so bound lists refresh the favourite indicator, because the collection
            // reference itself does not change.
            RaisePropertyChanged(() => FilteredRestaurants);
        }
        #endregion

        #region Lifecycle
        public override async Task Initialize()
        {
            // Kickoff our search
            await SafeOperation(PerformInitialSearch, errorHandler: InitResultError, onSuccess: InitResultSuccess);
            // The initial search is awaited before base initialization, and its errors go to
            // InitResultError instead of propagating.
            await base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // The null check keeps repeated ViewAppeared calls from stacking duplicate
            // subscriptions.
            if (_vendorInfoToken == null)
            {
                _vendorInfoToken = Messenger.SubscribeOnMainThread<VendorInfoMessage>(async (msg) =>
                {
                    await ShowPopupViewModel<VendorInfoViewModel, VendorInfoViewModel.NavigationParameters>(
                        new VendorInfoViewModel.NavigationParameters(msg.RestaurantId, false));
                });
            }
        }
        
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            if (_vendorInfoToken != null)
            {
                // Vendor info popups are only wanted while this view is on screen, so the
                // subscription is dropped and re-created on the next appearance.
                Messenger?.Unsubscribe<VendorInfoMessage>(_vendorInfoToken);
                _vendorInfoToken = null;
            }
        }

        private async Task PerformInitialSearch()
        {
            // Three paths: use the cached handoff zip code, search at the known location in the
            // background, or wait for the first location update.
            if (SearchByCachedAddress)
                await SearchByAddressCache();
            else if (_locationService.CurrentLocation != null)
                await SearchByLocationInBackground();
            else
                _locationService.CurrentLocationChanged += OnCurrentLocationChanged;
        }

        /// <summary>
        /// Raised by the location service when the device location changes; this handler is removed
        /// only in OnDispose.
        /// </summary>
        private void OnCurrentLocationChanged(object sender, EventArgs e)
        {
            // Also make sure there aren't any results or an active search
            if (Restaurants == null && !IsSearchingByAddress && string.IsNullOrWhiteSpace(Address))
                Task.Run(async () => await SearchByLocationInBackground());
        }
        #endregion

        #region SearchByAddress

        public bool IsSearchingByAddress
        {
            get
            {
                return _isSearchingByAddress;
            }
            set
            {
                // The loading indicator is toggled with a search-specific message before the flag
                // changes; IsSearchingByLocation, IsSelectingVendor and
                // CheckingDeliveryAvailability follow the same pattern.
                ToggleLoadingIndicator(Language.GetText("FindLocations_Loading_SearchByAddress"), value);
                SetProperty(ref _isSearchingByAddress, value);
            }
        }

        public bool IsSearchingByLocation
        {
            get
            {
                return _isSearchingByLocation;
            }
            set
            {
                ToggleLoadingIndicator(Language.GetText("FindLocations_Loading_SearchByLocation"), value);
                SetProperty(ref _isSearchingByLocation, value);
            }
        }

        public bool IsSelectingVendor
        {
            get => _isSelectingVendor;
            set
            {
                ToggleLoadingIndicator(Language.GetText("FindLocations_Loading_SelectingVendor"), value);
                SetProperty(ref _isSelectingVendor, value);
            }
        }

        public bool IsSearchingInBackground
        {
            get
            {
                return _isSearchingInBackground;
            }
            set
            {
                // Unlike the other busy flags, this one shows no loading indicator, so a
                // background location search does not block the UI.
                _isSearchingInBackground = value;
                RaisePropertyChanged(() => IsSearchingInBackground);
            }
        }

        /// <summary>
        /// Used as the CanExecute of both search commands, so only one foreground search can run at
        /// a time.
        /// </summary>
        public bool IsSearching => IsSearchingByAddress || IsSearchingByLocation;

        public IEnumerable<BindableRestaurant> Restaurants
        {
            get
            {
                return _restaurants;
            }
            set
            {
                // Every assignment passes through OnRestaurantsSet, so _restaurants may hold fewer
                // entries than the value assigned.
                _restaurants = OnRestaurantsSet(value);
                RaisePropertyChanged(() => Restaurants);
            }
        }

        public IReadOnlyCollection<BindableRestaurant> FilteredRestaurants
        {
            get
            {
                return _filteredRestaurants;
            }
            private set
            {
                _filteredRestaurants = value;
                RaisePropertyChanged(() => FilteredRestaurants);
            }
        }

        public IReadOnlyCollection<FilterOption> FilterOptions
        {
            get
            {
                return _filterOptions;
            }
            private set
            {
                _filterOptions = value;
                RaisePropertyChanged(() => FilterOptions);
            }
        }

        /// <summary>
        /// Filtering is offered only when there are at least two options; with one option there is
        /// nothing to choose between.
        /// </summary>
        public bool IsFilterable => _filterOptions != null && _filterOptions.Count > 1;

        /// <summary>
        /// True when the user has deselected at least one option; all options start selected.
        /// </summary>
        public bool IsFilterActive => _filterOptions != null && _filterOptions.Any(option => !option.IsSelected);

        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
                RaisePropertyChanged(() => Address);
            }
        }

        public bool CheckingDeliveryAvailability
        {
            get
            {
                return _checkingDeliveryAvailability;
            }
            set
            {
                ToggleLoadingIndicator(Language.GetText("FindLocationsView_CheckingDeliveryAvailability"), value);
                SetProperty(ref _checkingDeliveryAvailability, value);
            }
        }

        private IEnumerable<BindableRestaurant> _restaurants;
        private IReadOnlyCollection<BindableRestaurant> _filteredRestaurants;
        private IReadOnlyCollection<FilterOption> _filterOptions;
        private string _address;
        private bool _isSearchingByAddress;
        private bool _isSearchingByLocation;
        private bool _isSelectingVendor;
        private bool _isSearchingInBackground;

        private bool _checkingDeliveryAvailability;

        /// <summary>
        /// Commands are created lazily once and cached, so the CanExecute delegate stays tied to a
        /// single instance.
        /// </summary>
        private ICommand _searchByAddressCommand;
        public ICommand SearchByAddressCommand
        {
            get
            {
                return _searchByAddressCommand ??
                (_searchByAddressCommand = new MvxAsyncCommand(async () =>
                {
                    CurrentCommand = SearchByAddressCommand;

                    if (string.IsNullOrWhiteSpace(Address))
                    {
                        // -1 reports that the command finished without acting, here because the
                        // address was blank.
                        PublishCommandFinishedMessage(-1);
                        return;
                    }

                    // Clears the previous results right away; bindableRestaurants starts with
                    // whatever OnRestaurantsSet returns for null and is overwritten by the search.
                    Restaurants = null;
                    var bindableRestaurants = Restaurants;
                    // Runs after the search task completes and chooses which message, if any, the
                    // user should see.
                    Func<OperationResult> successCallback = () =>
                    {
                        Restaurants = bindableRestaurants;

                        // Raw results existed but OnRestaurantsSet removed them all, so the
                        // message names the current delivery mode instead of saying nothing was
                        // found.
                        if (!bindableRestaurants.IsNullOrEmpty() && _restaurants.IsNullOrEmpty())
                        {
                            // The configured label wins; otherwise the mode's friendly description
                            // is used in lower case.
                            var deliveryModeText = string.IsNullOrEmpty(StateManager.CurrentHandoffSelection.DeliveryModeLabel) ? StateManager.CurrentHandoffSelection.DeliveryMode.GetFriendlyDescription().ToLowerInvariant() : StateManager.CurrentHandoffSelection.DeliveryModeLabel;
                            string noVendorText = Language.GetText("FindLocations_Search_WithDeliveryHandoff_NoLocationsFound", deliveryModeText);
                            return OperationResult.ShowInfo(noVendorText);
                        }
                        else if (Restaurants.IsNullOrEmpty())
                        {
                            return OperationResult.ShowInfo(Language.GetText("Search_NoLocationsFound"));
                        }

                        return OperationResult.NoMessage();
                    };

                    await SafeOperation(Task.Run(async () =>
                    {
                        // The prefix check is case-insensitive, so "Vendor:abc" is also treated as
                        // a slug lookup.
                        if (Address.ToLower().StartsWith(VendorSlugSecret))
                            bindableRestaurants = await SearchBySlug(Address);
                        else
                            bindableRestaurants = await SearchByAddress(Address);
                    }), () => IsSearchingByAddress, false, onSuccess: successCallback);

                }, () => !IsSearching));
            }
        }

        /// <summary>
        /// Searches using only the zip code of the handoff address; try/finally makes sure the busy
        /// flag and its indicator are cleared even if the search throws.
        /// </summary>
        protected async Task SearchByAddressCache()
        {
            IsSearchingByAddress = true;
            try
            {
                Restaurants = await SearchByAddress(StateManager.CurrentHandoffSelection.Address.ZipCode);
            }
            finally
            {
                IsSearchingByAddress = false;
            }
        }

        private async Task<IEnumerable<BindableRestaurant>> SearchBySlug(string address)
        {
            // Removes the prefix by length, e.g. "vendor:abc" becomes "abc".
            string slug = address.Remove(0, VendorSlugSecret.Length);
            var result = await _searchService.GetRestaurantBySlug(slug);

            // Wrapped in a one-item list so the slug result passes through the same favourite
            // lookup and sorting as a normal search.
            return await GetSortedBindableRestaurants(new List<Restaurant>() { result });
        }

        private async Task<IEnumerable<BindableRestaurant>> SearchByAddress(string address)
        {
            MvxCoordinates coords = null;

            try
            {
                // Only the first geocoder match is used; any exception leaves coords null.
                coords = (await _geocoder.GeocodeAddress(address).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (Exception) { /* this is expected to fail if the network doesn't work, don't want this to raise exceptions up */ }

            //Only use the generalized geocoding if the built in one failed.
            var restaurants = coords == null ? await _searchService.GetRestaurantsNear(address).ConfigureAwait(false) : await _searchService.GetRestaurantsNear(coords.Latitude, coords.Longitude).ConfigureAwait(false);

            // Example: if "Springfield" cannot be geocoded, the address text itself is sent to
            // GetRestaurantsNear, and the results are sorted the same way either way.
            return await GetSortedBindableRestaurants(restaurants);
        }

        private ICommand _searchByLocationCommand;
        public ICommand SearchByLocationCommand
        {
            get
            {
                return _searchByLocationCommand ??
                (_searchByLocationCommand = new MvxAsyncCommand(async () =>
                {
                    // Stored before the early return so that the finished message below is
                    // attributed to this command.
                    CurrentCommand = SearchByLocationCommand;

                    if (_locationService.CurrentLocation == null)
                    {
                        PublishCommandFinishedMessage(-1);
                        return;
                    }

                    Restaurants = null;
                    var bindableRestaurants = Restaurants;
                    Func<OperationResult> successCallback = () =>
                    {
                        Restaurants = bindableRestaurants;

                        // The empty-result message is shown only when no other search is still
                        // running.
                        if (!IsSearching && (Restaurants == null || !Restaurants.Any()))
                            return OperationResult.ShowInfo(Language.GetText("Search_NoLocationsFound"));

                        return OperationResult.NoMessage();
                    };

                    await SafeOperation(Task.Run(async () => bindableRestaurants = await SearchByLocationAsync()),
                        () => IsSearchingByLocation, false, onSuccess: successCallback);

                }, () => !IsSearching));
            }
        }

        private async Task<IEnumerable<BindableRestaurant>> SearchByLocationAsync()
        {
            // Returns an empty list rather than null when no location is known, so callers can
            // test the result without a null check.
            if (_locationService.CurrentLocation == null)
                return new List<BindableRestaurant>();

            var coordinates = _locationService.CurrentLocation.Coordinates;
            var restaurants =
                await _searchService.GetRestaurantsNear(coordinates.Latitude, coordinates.Longitude).ConfigureAwait(false);

            return await GetSortedBindableRestaurants(restaurants);
        }

        private async Task SearchByLocationInBackground()
        {
            await BackgroundSafeOperation(Task.Run(async () =>
            {
                // Runs on a pool thread; existing results are replaced only by a non-empty result.
                IsSearchingInBackground = true;

                var results = await SearchByLocationAsync();
                if (!results.IsNullOrEmpty())
                    Restaurants = results;

                // Called explicitly so FilteredRestaurants is rebuilt even when Restaurants was
                // not reassigned.
                UpdateFilteredRestaurants();

                IsSearchingInBackground = false;
            }));
        }

        private async Task<IEnumerable<BindableRestaurant>> GetSortedBindableRestaurants(IEnumerable<Restaurant> restaurants)
        {
            // Favourites are fetched only for a signed-in user; otherwise every restaurant is
            // marked as not favourite.
            var favoriteLocations = CurrentUser != null ? (await UserService.ListFavoriteLocations()).ToList() : new List<FaveLocation>();

            // Sort order: online-ordering restaurants first, then favourites, then nearest.
            // Example: A (online, 2 km), B (online, favourite, 5 km), C (no online, favourite, 1
            // km) sort as B, A, C. The result is a deferred LINQ query.
            return restaurants.Select(restaurant => new BindableRestaurant(restaurant, favoriteLocations.Any(fave => fave.VendorId == restaurant.Id), Language, Messenger))
                .OrderByDescending(r => r.SupportsOnlineOrdering)
                .ThenByDescending(r => r.IsFavorite)
                .ThenBy(r => r.Distance);
        }

        private ICommand _selectRestaurantCommand;
        public ICommand SelectRestaurantCommand
        {
            get
            {
                return _selectRestaurantCommand ??
                (_selectRestaurantCommand = new MvxAsyncCommand<BindableRestaurant>(async (restaurant) =>
                    {
                        await OnRestaurantSelected(restaurant);
                    }));
            }
        }
        #endregion

        #region Filter Commands
        public ICommand FilterResultsCommand
        {
            get
            {
                // Opens the filter screen with the current options; the options it returns are
                // assigned back, which rebuilds FilteredRestaurants through OnPropertyChanged.
                return new MvxAsyncCommand(() => ShowSubViewModel<LocationFilterViewModel, IReadOnlyCollection<FilterOption>, LocationFilterViewModel.NavigationParameters>(
                    new LocationFilterViewModel.NavigationParameters(FilterOptions), filterOptions => FilterOptions = filterOptions));
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Hook for derived classes to reject a selection; the default accepts every restaurant.
        /// </summary>
        protected virtual Task<bool> ValidateRestaurantSelection(BindableRestaurant restaurant)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Called only after ValidateRestaurantSelection returns true.
        /// </summary>
        protected abstract Task OnValidRestaurantSelected(BindableRestaurant restaurant);

        // use this method to inject away restaurants specific to derived class
        protected virtual IEnumerable<BindableRestaurant> OnRestaurantsSet(IEnumerable<BindableRestaurant> restaurants)
        {
            return restaurants;
        }

        /// <summary>
        /// Responds to this view model's own property notifications and keeps FilterOptions and
        /// FilteredRestaurants in step with Restaurants.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == nameof(FilterOptions))
            {
                UpdateFilteredRestaurants();
            }
            else if (propertyChangedEventArgs.PropertyName == nameof(Restaurants))
            {
                UpdateFilterOptions();
            }
        }

        /// <summary>
        /// Duplicate selections are dropped while one is still being handled. IsSelectingVendor is
        /// reset even if validation or selection throws.
        /// </summary>
        private async Task OnRestaurantSelected(BindableRestaurant restaurant)
        {
            // Don't allow duplicate selections
            if (IsSelectingVendor)
                return;

            // Set so that the finished message below is linked to the selection command.
            CurrentCommand = SelectRestaurantCommand;

            IsSelectingVendor = true;

            try
            {
                if (await ValidateRestaurantSelection(restaurant))
                    await OnValidRestaurantSelected(restaurant);
            }
            catch
            {
                IsSelectingVendor = false;
                throw;
            }

            if (FilteredRestaurants != null)
                PublishCommandFinishedMessage(FilteredRestaurants.ToList().IndexOf(restaurant));
            else
                PublishCommandFinishedMessage(0);

            // Not in a finally block: the catch above resets the flag on failure, and this line
            // resets it after success or a rejected validation.
            IsSelectingVendor = false;
        }

        private void UpdateFilteredRestaurants()
        {
            // Both queries are null when FilterOptions is null; they are lazy and are evaluated
            // during filtering.
            var selectedFilters = FilterOptions
                ?.Where(filterOption => filterOption.IsSelected)
                .Select(filterOption => filterOption.Name);
            var filteredOutFilters = FilterOptions
                ?.Where(filterOption => !filterOption.IsSelected)
                .Select(filterOption => filterOption.Name);

            // No filtering when nothing is selected or when every option is selected, so the full
            // list is shown; ToList gives a stable snapshot.
            if (Restaurants == null || selectedFilters == null || !selectedFilters.Any() || !filteredOutFilters.Any())
            {
                FilteredRestaurants = Restaurants?.ToList();
            }
            else
            {
                // A restaurant is kept if any attribute is selected, or it is available for online
                // ordering and that option is selected, or it supports online ordering and one of
                // its delivery-mode descriptions is selected; because && binds tighter than ||,
                // the last three conditions form one group.
                FilteredRestaurants = Restaurants
                    .Where(restaurant => (restaurant.Attributes != null
                                          && restaurant.Attributes.Any(attribute => attribute != null
                                                                                    && selectedFilters.Contains(attribute)))
                                         || (restaurant.SupportsOnlineOrdering
                                             && restaurant.IsAvailable
                                             && selectedFilters.Contains(Language.GetText("FindLocations_Filter_OnlineOrdering")))
                                         || (restaurant.SupportsOnlineOrdering)
                                         && restaurant.GetSupportedDeliveryModes() != null
                                         && restaurant.GetSupportedDeliveryModes().Select(mode => mode.GetFriendlyDescription(restaurant)).Any(deliveryMode => selectedFilters.Contains(deliveryMode)))
                    .ToList();
            }
        }

        private void UpdateFilterOptions()
        {
            // The HashSet removes duplicates, so two restaurants that both offer the same delivery
            // mode produce one option.
            var allFilterHashSet = new HashSet<string>();

            if (_restaurants != null)
            {
                // Restaurants with no delivery modes or attributes add nothing instead of
                // throwing.
                var deliveryModes = _restaurants.SelectMany(restaurant => restaurant.GetSupportedDeliveryModes()?.Select(mode => mode.GetFriendlyDescription(restaurant)) ?? new List<string>());
                allFilterHashSet.UnionWith(deliveryModes);

                var attributes = _restaurants.SelectMany(restaurant => restaurant.Attributes ?? new List<string>());
                allFilterHashSet.UnionWith(attributes);

                // The online-ordering option appears only if at least one restaurant both supports
                // online ordering and is available.
                if (_restaurants.Any(restaurant => restaurant.SupportsOnlineOrdering && restaurant.IsAvailable))
                    allFilterHashSet.Add(Language.GetText("FindLocations_Filter_OnlineOrdering"));
            }

            // Every option starts selected, so a new result set is shown unfiltered until the user
            // changes the filters.
            FilterOptions = allFilterHashSet.Any()
                ? allFilterHashSet.Select(filterName => new FilterOption(filterName, true)).ToList()
                : new List<FilterOption>();
        }
        #endregion

        #region IDispose
        protected override void OnDispose()
        {
            // Removes the handler that PerformInitialSearch may have attached, so the location
            // service no longer calls back into this view model.
            if (_locationService != null)
                _locationService.CurrentLocationChanged -= OnCurrentLocationChanged;

            PropertyChanged -= OnPropertyChanged;

            if (_favoriteLocationToken != null)
            {
                Messenger?.Unsubscribe<FavoriteLocationChangedMessage>(_favoriteLocationToken);
                _favoriteLocationToken = null;
            }

            if (_vendorInfoToken != null)
            {
                Messenger?.Unsubscribe<VendorInfoMessage>(_vendorInfoToken);
                _vendorInfoToken = null;
            }

            base.OnDispose();
        }
        #endregion
    }
}
