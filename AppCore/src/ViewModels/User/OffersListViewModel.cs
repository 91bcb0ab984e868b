/*
 * Loads one restaurant and its loyalty offers for a restaurant id, then lets the user open an
 * offer's details or the restaurant info popup. Prepare stores the id, and Initialize fetches the
 * restaurant and the offers in parallel inside SafeOperation. Errors go to InitResultError, and
 * completion goes to an overridden InitResultSuccess that also requires a restaurant. ViewOffer
 * serializes the chosen offer to JSON and navigates to OfferDetailsViewModel, using the
 * restaurant's id as the vendor id.
 */
using AppCore.Services;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Vendor;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex;
using MibeRex.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Logging;

namespace AppCore.ViewModels.User
{
    public class OffersListViewModel : ViewModelBase, IMvxViewModel<OffersListViewModel.NavigationParameters>
    {
        public class NavigationParameters
        {
            public long RestaurantId { get; set; }

            public NavigationParameters() { }

            public NavigationParameters(long restaurantId)
            {
                RestaurantId = restaurantId;
            }
        }

        private readonly ISearchService _searchService;
        private readonly IMvxJsonConverter _jsonConverter;

        private NavigationParameters _parameters;
        
        public OffersListViewModel(IMvxMessenger messenger, IBasketService basketService, ISearchService searchService, 
                                   IAppConfiguration configuration, IUserService userService, ILogger logger,
                                   IAnalyticsDispatcher analyticsEngine, IMvxJsonConverter jsonConverter)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _searchService = searchService;
            _jsonConverter = jsonConverter;
        }

        public override async Task Initialize()
        {
            // Both requests start before either is awaited. Task.WhenAll waits for both, so the
            // Result reads below do not block. If either request faults, the exception reaches
            // InitResultError.
            await SafeOperation(Task.Run(async () =>
            {
                var restaurantTask = _searchService.GetRestaurant(_parameters.RestaurantId);
                var offersTask = UserService.GetOffers(_parameters.RestaurantId);

                await Task.WhenAll(restaurantTask, offersTask);

                Restaurant = restaurantTask.Result;
                Offers = offersTask.Result;
            }), errorHandler: InitResultError, onSuccess: InitResultSuccess);
            
            await base.Initialize();
        }

        protected override OperationResult InitResultSuccess()
        {
            // A fetch that completes but returns no restaurant is still treated as a failure: the
            // default error is shown and loading finishes unsuccessfully. A null offers list is
            // not checked here.
            if (Restaurant == null) return OperationResult.ShowError(Language.GetText("DefaultErrorMessage"), () => FinishedLoading(false));
           
            return base.InitResultSuccess();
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

        private IList<LoyaltyReward> _offers;
        public IList<LoyaltyReward> Offers
        {
            get { return _offers; }
            // The setter also raises HasOffers, because that property is computed from _offers and
            // has no setter of its own.
            private set
            {
                _offers = value;
                RaisePropertyChanged(() => Offers);
                RaisePropertyChanged(() => HasOffers);
            }
        }

        /// <summary>
        /// False when the list is null or empty, because a null Count makes the comparison false.
        /// </summary>
        public bool HasOffers => _offers?.Count > 0;

        public ICommand ShowInfoCommand => new MvxAsyncCommand(async () =>
        {
            // Opens the restaurant info popup with the show-menu item hidden. This needs
            // Restaurant to have loaded.
            await this.ShowPopupViewModel<VendorInfoViewModel, VendorInfoViewModel.NavigationParameters>(
                new VendorInfoViewModel.NavigationParameters(Restaurant.Id, displayShowMenuItem: false));
        });

        public IMvxAsyncCommand<LoyaltyReward> ViewOfferCommand => new MvxAsyncCommand<LoyaltyReward>(ViewOffer);

        private Task ViewOffer(LoyaltyReward offer)
        {
            // OfferDetailsViewModel expects the offer as a JSON string and deserializes it with
            // the same converter type.
            var offerJson = _jsonConverter.SerializeObject(offer);
            return NavigationService.Navigate<OfferDetailsViewModel, OfferDetailsViewModel.NavigationParameters>(new OfferDetailsViewModel.NavigationParameters(offerJson, Restaurant.Id));
        }

        public void Prepare(NavigationParameters parameter)
        {
            _parameters = parameter;
        }
    }
}
