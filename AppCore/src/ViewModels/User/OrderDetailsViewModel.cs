/*
 * Shows the details of one order identified by its id. Loading and display come from
 * OrderDisplayViewModelBase, and this subclass only decides whether re-ordering, the time placed
 * and the thank-you message are shown.
 */
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using AppCore.Services;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Data.Repositories;
using AppCore.ViewModels.Base;
using AppCore.Extensions;

namespace AppCore.ViewModels.User
{
    public class OrderDetailsViewModel : OrderDisplayViewModelBase, IMvxViewModel<OrderDetailsViewModel.NavigationParameters>
    {
        public class NavigationParameters : NavigationParametersBase
        {
            public NavigationParameters()
            {
            }

            public NavigationParameters(string orderId) : base(orderId)
            {
            }
        }
        
        public OrderDetailsViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, 
                                     IUserService userService, ISearchService searchService, ILogger logger, IAnalyticsDispatcher analyticsEngine, 
                                     IDialogInputService inputService, IKeyValueStore keyValueStore, IAccessibilityManager accessibilityManager, 
                                     IStateManager stateManager, ILoginProviderService loginProviderService)
                                   : base(messenger, basketService, configuration, userService, searchService, logger, analyticsEngine, inputService, 
                                          accessibilityManager, keyValueStore, loginProviderService, stateManager: stateManager)
        {
        }

        /// <summary>
        /// Re-ordering is offered exactly when saving as a favorite is.
        /// </summary>
        public override bool CanReOrder => CanSaveAsFavorite;
        
        /// <summary>
        /// The comparison with true turns a missing Order or an unset TimePlaced into false.
        /// </summary>
        public override bool ShowTimePlaced => Order?.TimePlaced.HasValue == true;

        /// <summary>
        /// The thank-you message appears only while the order is pending check-in.
        /// </summary>
        public override bool ShowThankYou => IsPendingCheckIn;

        public void Prepare(NavigationParameters parameter)
        {
            // The order id carried by the parameters is passed to the base class's Prepare.
            base.Prepare(parameter);
        }
    }
}
