/*
 * Shows one vendor's details. Prepare stores the navigation parameters, and Initialize then reads
 * their VendorId on a background task to load the restaurant (unless one is already set), its
 * weekly hours and, for a signed-in user, the matching favorite location, so Prepare must run
 * first. UpdateFavoriteLocationCommand toggles the favorite by saving or deleting it, updates the
 * accessibility payload and publishes a FavoriteLocationChangedMessage. HandlePropertyChanged ties
 * IsFavorite to FavoriteLocation, so every assignment of FavoriteLocation, whether from loading or
 * toggling, also refreshes bindings on IsFavorite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Accessibility;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Messaging.Messages;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.PhoneCall;
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Vendor
{
    public class VendorInfoViewModel : ViewModelBase, IMvxViewModel<VendorInfoViewModel.NavigationParameters>, IMvxViewModel
    {
        public VendorInfoViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            ISearchService searchService,
            IAppConfiguration configuration,
            IUserService userService,
            IMvxPhoneCallTask phoneCallTask,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, null, null, null, null, null, null, null)
        {
            _searchService = searchService;
            _phoneCallTask = phoneCallTask;
            _messenger = messenger;
            // The calendar selection starts on Business until a binding changes it.
            _selectedCalendarType = CalendarType.Business;
            // The view model listens to its own notifications so that derived properties such as
            // IsFavorite are re-raised when their source property changes.
            PropertyChanged += HandlePropertyChanged;
        }

        public class NavigationParameters
        {
            public long VendorId { get; set; }
            public bool DisplayShowMenuItem { get; set; }

            public NavigationParameters()
            {
                
            }

            /// <summary>
            /// With only a vendor id, displayShowMenuItem is false, so the menu item stays hidden
            /// unless the caller asks for it.
            /// </summary>
            public NavigationParameters(long vendorId, bool displayShowMenuItem = false)
            {
                VendorId = vendorId;
                DisplayShowMenuItem = displayShowMenuItem;
            }
        }

        private readonly ISearchService _searchService;
        private readonly IMvxPhoneCallTask _phoneCallTask;
        private readonly IMvxMessenger _messenger;
        private NavigationParameters _parameters;
        private Restaurant _restaurant;
        private FaveLocation _favoriteLocation;
        private IList<RestaurantHoursSummary> _hours;
        private CalendarType _selectedCalendarType;
        private bool _displayShowMenuItem;

        public Restaurant Restaurant
        {
            get { return _restaurant; }
            set
            {
                _restaurant = value;
                RaisePropertyChanged(() => Restaurant);
                // CustomerMessage is computed from Restaurant, so it is re-raised on every
                // assignment to keep bound text in step.
                RaisePropertyChanged(() => CustomerMessage);
            }
        }
        public FaveLocation FavoriteLocation
        {
            get { return _favoriteLocation; }
            set
            {
                _favoriteLocation = value;
                RaisePropertyChanged(() => FavoriteLocation);
            }
        }
        /// <summary>
        /// Derived from FavoriteLocation; HandlePropertyChanged raises it whenever FavoriteLocation
        /// changes, so a bound favourite icon follows it.
        /// </summary>
        public bool IsFavorite => FavoriteLocation != null;
        public AccessibilityPayload FavoritePayload { get; private set; }
        public string CustomerMessage => Restaurant.GetCustomerMessage();
        public IList<RestaurantHoursSummary> Hours
        {
            get { return _hours; }
            set
            {
                _hours = value;
                RaisePropertyChanged(() => Hours);
            }
        }
        public CalendarType SelectedCalendarType
        {
            get { return _selectedCalendarType; }
            set
            {
                _selectedCalendarType = value;
                RaisePropertyChanged(() => SelectedCalendarType);
            }
        }

        public bool DisplayShowMenuItem
        {
            get { return _displayShowMenuItem; }
            set
            {
                _displayShowMenuItem = value;
                RaisePropertyChanged(() => DisplayShowMenuItem);
            }
        }

        public async override Task Initialize()
        {
            // InitializeRestaurant runs through Task.Run so the service calls start on a pool
            // thread, and base.Initialize is awaited only after that operation and its result
            // handlers finish.
            await SafeOperation(Task.Run(async () => await InitializeRestaurant()), errorHandler: InitResultError, onSuccess: InitResultSuccess);
            await base.Initialize();
        }

        /// <summary>
        /// Forwards FavoriteLocation changes to IsFavorite; subscribed to PropertyChanged in the
        /// constructor.
        /// </summary>
        private void HandlePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FavoriteLocation))
            {
                RaisePropertyChanged(() => IsFavorite);
            }
        }

        private async Task InitializeRestaurant()
        {
            // An already assigned Restaurant is kept. On a second run only the hours and favorite
            // are fetched again.
            if (Restaurant == null)
            {
                Restaurant = await _searchService.GetRestaurant(_parameters.VendorId);
            }
            Hours = await _searchService.GetWeeklyHours(_parameters.VendorId);
            // Without a signed-in user the favorites are not requested and FavoriteLocation keeps
            // its current value, which is null on a new instance, so IsFavorite reads false.
            if (CurrentUser != null)
                FavoriteLocation = (await UserService.ListFavoriteLocations()).FirstOrDefault(IsFavoriteLocation);
        }

        private bool IsFavoriteLocation(FaveLocation favoriteLocation)
        {
            // Favorites match on VendorId alone. For example, with favorites for vendors 5 and 9
            // and VendorId 9, FirstOrDefault picks the second, and with none matching it yields
            // null.
            return favoriteLocation.VendorId == _parameters.VendorId;
        }

        public ICommand ShowLocationCommand => new MvxAsyncCommand(async () =>
        {
            // Navigation is awaited first, so the ShowMap event is logged only after the location
            // screen's navigation completes.
            await NavigationService.Navigate<VendorLocationViewModel, VendorLocationViewModel.NavigationParameters>(new VendorLocationViewModel.NavigationParameters(Restaurant.Id));
            LogEvent("Location", "ShowMap", $"Restaurant Id: {Restaurant.Id}, Restaurant Name: {Restaurant.Name}");
        });

        public ICommand ShowMenuCommand => new MvxAsyncCommand(async () =>
        {
            await NavigationService.Navigate<VendorMenuViewModel, VendorMenuViewModel.NavigationParameters>(new VendorMenuViewModel.NavigationParameters(Restaurant.Id));
        });

        public ICommand CallLocationCommand => new MvxCommand(() =>
        {
            // The restaurant name is passed as the call's display name, and the telephone is
            // passed through CleanPhoneNumber before dialing.
            _phoneCallTask.MakePhoneCall(Restaurant.Name, Restaurant.Telephone.CleanPhoneNumber());
            LogEvent("Location", "Call", $"Restaurant Id: {Restaurant.Id}, Restaurant Name: {Restaurant.Name}");
        });

        private ICommand _updateFavoriteLocationCommand;
        /// <summary>
        /// The command is cached in the field, unlike the other commands that are rebuilt on each
        /// read, so every read returns the same instance that the body stores in CurrentCommand.
        /// </summary>
        public ICommand UpdateFavoriteLocationCommand => _updateFavoriteLocationCommand ?? (_updateFavoriteLocationCommand = new MvxAsyncCommand(async () =>
        {
            await SafeOperation(Task.Run(async () =>
            {
                CurrentCommand = UpdateFavoriteLocationCommand;
                // For this reference type, default is null, so a missing favorite is saved and an
                // existing one is deleted by its VendorId. Each assignment raises IsFavorite
                // through HandlePropertyChanged.
                if (FavoriteLocation == default)
                {
                    FavoriteLocation = await UserService.SaveRestaurantAsFavoriteLocation(Restaurant.Id);
                }
                else
                {
                    await UserService.DeleteFavoriteLocation(FavoriteLocation.VendorId);
                    FavoriteLocation = default;
                }
            }), operationFlag: () => IsUpdatingFavoriteLocation, onSuccess: () =>
            {
                var favoriteState = IsFavorite ? AccessibilityState.Favorite : AccessibilityState.NotFavorite;
                // The payload is touched only when it exists and its state differs. A toggle from
                // not favorite to favorite sets State to Favorite, marks it Initialized and raises
                // one notification, while an unchanged state raises none.
                if (!(FavoritePayload is null) && FavoritePayload.State != favoriteState)
                {
                    FavoritePayload.State = favoriteState;
                    FavoritePayload.Initialized = true;
                    RaisePropertyChanged(() => FavoritePayload);
                }

                // The published isFavorite flag uses the same null test as IsFavorite, so
                // listeners get the state this view model now shows.
                _messenger.Publish(new FavoriteLocationChangedMessage(this, new BindableRestaurant(Restaurant, isFavorite: FavoriteLocation != default)));
                return OperationResult.NoMessage();
            });
        }));

        private bool _isUpdatingFavoriteLocation;
        public bool IsUpdatingFavoriteLocation
        {
            get { return _isUpdatingFavoriteLocation; }
            set
            {
                // Every assignment, including one that repeats the current value, calls
                // ToggleLoadingIndicator with the favorite loading text before SetProperty stores
                // the value.
                ToggleLoadingIndicator(Language.GetText("VendorInfo_Favorite_Loading"), value);
                SetProperty(ref _isUpdatingFavoriteLocation, value);
            }
        }

        public void Prepare(NavigationParameters parameter)
        {
            _parameters = parameter;
            // A null parameter leaves the menu item hidden.
            DisplayShowMenuItem = parameter?.DisplayShowMenuItem ?? false;
        }
    }
}
