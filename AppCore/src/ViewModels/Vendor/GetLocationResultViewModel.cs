/*
 * Lets the user pick a restaurant location and hands the choice back to the screen that opened it.
 * Prepare stores the navigation parameters, and Initialize passes them to InitSubViewModel before
 * base initialization runs. When the base class reports a valid restaurant selection through
 * OnValidRestaurantSelected, the chosen restaurant becomes this view model's IReturn result.
 */
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using AppCore.ViewModels.Base;
using System.Threading.Tasks;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Adapters;
using AppCore.Services;
using AppCore.Configuration;
using AppCore.Logging;

namespace AppCore.ViewModels.Vendor
{
    [DoesNotRequireLoading]
    public class GetLocationResultViewModel : FindLocationsViewModelBase, IReturn<BindableRestaurant>, IMvxViewModel<GetLocationResultViewModel.NavigationParameters>
    {
        /// <summary>
        /// Set by Prepare before Initialize reads it. The parameter type adds no members of its own
        /// beyond what SubViewModelParametersBase carries.
        /// </summary>
        private NavigationParameters _parameters;

        public GetLocationResultViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            ISearchService searchService,
            IAppConfiguration configuration,
            IUserService userService,
            ILocationService locationService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IGeocoder geocoder)
            : base(messenger, basketService, searchService, configuration, userService, locationService, logger, analyticsEngine, geocoder)
        {
            
        }

        public override Task Initialize()
        {
            // Runs before base.Initialize so the sub-view-model setup from the parameters is in
            // place first. If Prepare was never called, null is passed on.
            InitSubViewModel(_parameters);

            
            return base.Initialize();
        }

        /// <summary>
        /// Search stays visible, and cached-address search is off, so the user runs a fresh search
        /// rather than reusing a stored address.
        /// </summary>
        public override bool HideSearch => false;

        public override bool SearchByCachedAddress => false;

        protected override Task OnValidRestaurantSelected(BindableRestaurant restaurant)
        {
            // Completes the IReturn contract: the caller receives the selected restaurant as its
            // result.
            return ReturnResult(restaurant);
        }

        public class NavigationParameters : SubViewModelParametersBase
        {
            public NavigationParameters()
            {
            }
        }

        public void Prepare(NavigationParameters parameter)
        {
            _parameters = parameter;
        }
    }
}
