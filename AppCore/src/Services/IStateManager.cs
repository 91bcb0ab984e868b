/*
 * Holds the app's shared session state behind one interface. This covers the signed-in user, the
 * current basket and restaurant, handoff and payment choices, option-selection caches keyed by id,
 * pending check-in order ids and a deep-link URL. Most members are read-write properties, so any
 * holder of the interface can replace them.
 */
using System.Collections.Generic;
using AppCore.Data.Entities;
using AppCore.ViewModels.Adapters;
using MibeRex.Entities;
using AppCore.ViewModels.Adapters.Checkout;
using User = AppCore.Data.Entities.User;

namespace AppCore.Services
{
    public interface IStateManager
    {
        User CurrentUser { get; set; }
        Basket CurrentBasket { get; set; }
        HandoffDetails CurrentHandoffSelection { get; set; }
        IEnumerable<IPaymentOption> CurrentPaymentOptions { get; set; }
        Restaurant CurrentRestaurant { get; set; }
        /// <summary>
        /// SupportedCountries and IsUserLoggedIn have only getters, so callers cannot assign them.
        /// </summary>
        IList<string> SupportedCountries { get; }
        bool IsUserLoggedIn { get; }
        bool BasketTransfered { get; set; }
        IDictionary<long, List<OptionSelectionItem>> OptionSelectionItemsCache { get; set; }
        List<BasketChoice> BasketChoice { get; set; }
        IDictionary<long, OptionGroupManagerCacheItem> OptionGroupManagerCache { get; set; }
        string FlyBuyCustomerToken { get; set; }
        /// <summary>
        /// The pending check-in list has a setter and is also changed through
        /// AddOrderIdPendingCheckIn and RemoveOrderIdPendingCheckIn.
        /// </summary>
        IList<string> OrderIdsPendingCheckIn { get; set; }
        /// <summary>
        /// This flag has only a getter and is declared next to the method that records a view of
        /// the banner.
        /// </summary>
        bool ShowContactlessDeliveryBanner { get; }
        void RegisterContactlessDeliveryBannerViewed();
        void AddOrderIdPendingCheckIn(string orderId);
        void RemoveOrderIdPendingCheckIn(string orderId);
        string DeepLinkUrl { get; set; }
        string HandoffInvalidBasketCheck { get; set; }

    }
}
