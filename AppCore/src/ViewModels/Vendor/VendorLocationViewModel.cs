/*
 * Shows one vendor on a map. Prepare stores the vendor id, Initialize loads the restaurant on a
 * background task, and MapEntities exposes it as a one-element list, or an empty one while no
 * restaurant is loaded. A lookup that returns null becomes an InvalidDataException carrying a
 * localized message, raised inside the SafeOperation that was given InitResultError as its error
 * handler.
 */
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AppCore.ViewModels.Vendor
{
    public class VendorLocationViewModel : ViewModelBase, IMvxViewModel<VendorLocationViewModel.NavigationParameters>, IMvxViewModel
    {
        public VendorLocationViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            ISearchService searchService,
            AppCore.Configuration.IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, null, null, null, null, null, null, null)
        {
            _searchService = searchService;
        }

        public class NavigationParameters
        {
            public long VendorId { get; set; }

            public NavigationParameters()
            {

            }

            public NavigationParameters(long vendorId)
                => VendorId = vendorId;
        }

        private readonly ISearchService _searchService;
        private NavigationParameters _parameters;
        private Restaurant _restaurant;
        public Restaurant Restaurant
        {
            get { return _restaurant; }
            set
            {
                _restaurant = value;
                RaisePropertyChanged(() => Restaurant);
                // MapEntities is derived from Restaurant, so the map binding is refreshed on each
                // assignment.
                RaisePropertyChanged(() => MapEntities);
            }
        }
        public IEnumerable<BindableRestaurant> MapEntities
            => Restaurant is null ? Enumerable.Empty<BindableRestaurant>() : new List<BindableRestaurant>() { new BindableRestaurant(Restaurant) };

        public async override Task Initialize()
        {
            await SafeOperation(Task.Run(InitializeRestaurant), errorHandler: InitResultError, onSuccess: InitResultSuccess);
            await base.Initialize();
        }

        public void Prepare(NavigationParameters parameter) => _parameters = parameter;

        private async Task InitializeRestaurant()
        {
            // Restaurant is assigned before the null check, so a failed lookup still raises
            // MapEntities, now empty, before the exception is thrown.
            Restaurant = await _searchService.GetRestaurant(_parameters.VendorId);
            if (Restaurant == null)
                throw new System.IO.InvalidDataException(Language.GetText("VendorLocation_LocationException", _parameters.VendorId));
        }
    }
}
