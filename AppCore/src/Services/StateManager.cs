/*
 * Holds the app's shared session state: the signed-in user, the basket being built, the chosen
 * restaurant, handoff and payment choices, and a few persisted flags. The user, the restaurant,
 * the FlyBuy token, the pending check-in order ids and the banner view count are written to the
 * key-value store, so they outlast the object. Changing the user, basket or restaurant publishes a
 * messenger message so other parts can react. Clearing the user also clears the basket, which in
 * turn clears the payment options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppCore.Configuration;
using AppCore.Data.Entities;
using static AppCore.Data.Entities.KeyValuePair;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.ViewModels.Adapters.Checkout;
using MvvmCross.Plugin.Messenger;
using MibeRex.Entities;
using MibeRex.Extensions;
using User = AppCore.Data.Entities.User;

namespace AppCore.Services
{
    public class StateManager : IStateManager
    {
        /// <summary>
        /// The banner stays visible while the stored count is at most this value.
        /// </summary>
        private const int MaxContactlessDeliveryBannerViews = 10;

        private readonly IMvxMessenger _messenger;
        private readonly IKeyValueStore _keyValueStore;

        private User _currentUser;
        private Basket _currentBasket;
        private Restaurant _currentRestaurant;
        /// <summary>
        /// Fallback for SupportedCountries when no restaurant is chosen or the restaurant gives no
        /// list.
        /// </summary>
        private List<string> _defaultCountries = new List<string>() { "CA", "US" };

        public StateManager(IMvxMessenger messenger, IKeyValueStore keyValueStore)
        {
            _messenger = messenger;
            _keyValueStore = keyValueStore;
            // Only the user is restored from the store at start-up; the other properties begin
            // unset apart from the handoff selection below.
            _currentUser = _keyValueStore.Get<User>(StoreKey.CurrentUser);
            CurrentHandoffSelection = new HandoffDetails();
        }

        /// <summary>
        /// The logged-in Olo User - NULL if not logged in.
        /// </summary>
        public User CurrentUser
        {
            get
            {
                return _currentUser;
            }
            set
            {
                // Assigning the value already held stores nothing and publishes no message.
                if (_currentUser == value)
                    return;

                if (value == null)
                    _keyValueStore.Remove(StoreKey.CurrentUser);
                else
                    _keyValueStore.Store(StoreKey.CurrentUser, value);

                // The field is set before publishing, so listeners that read CurrentUser in
                // response see the new user.
                _currentUser = value;
                _messenger.Publish(new Messaging.Messages.UserChangedMessage(this, CurrentUser));

                if (_currentUser == null)
                    CurrentBasket = null;
            }
        }

        /// <summary>
        /// Indicates if the User is currently logged in.
        /// </summary>
        public bool IsUserLoggedIn => CurrentUser != null;

        /// <summary>
        /// The Basket that the User is currently building - NULL if none.
        /// </summary>
        public Basket CurrentBasket
        {
            get
            {
                return _currentBasket;
            }
            set
            {
                if (_currentBasket == value)
                    return;

                // A contact number already entered on the old basket is copied onto the replacing
                // basket. For example, if the old basket holds one number and a new basket is
                // assigned, the new basket takes that number, even over one it already had.
                if(_currentBasket != null && value != null && !string.IsNullOrEmpty(_currentBasket.ContactNumber))
                {
                    value.ContactNumber = _currentBasket.ContactNumber;
                }

                _currentBasket = value;
                _messenger.Publish(new Messaging.Messages.BasketChangedMessage(this, CurrentBasket));

                if (_currentBasket == null)
                {
                    // With no basket, any previously offered payment options are dropped.
                    CurrentPaymentOptions = null;
                }
            }
        }

        public HandoffDetails CurrentHandoffSelection { get; set; }

        /// <summary>
        /// The PaymentType that the User has chosen from the list of available options - NULL if none.
        /// </summary>
        public IEnumerable<IPaymentOption> CurrentPaymentOptions { get; set; }

        public IDictionary<long, List<OptionSelectionItem>> OptionSelectionItemsCache { get; set; }

        public IDictionary<long, OptionGroupManagerCacheItem> OptionGroupManagerCache { get; set; }

        public List<BasketChoice> BasketChoice { get; set; }

        /// <summary>
        /// The Olo Restaurant that the User wants to order from - NULL if none.
        /// </summary>
        public Restaurant CurrentRestaurant
        {
            get => _currentRestaurant;
            set
            {
                if (_currentRestaurant == value)
                    return;

                // Persisted like the user, and a message is published after the field changes.
                if (value == null)
                    _keyValueStore.Remove(StoreKey.CurrentRestaurant);
                else
                    _keyValueStore.Store(StoreKey.CurrentRestaurant, value);

                _currentRestaurant = value;
                _messenger.Publish(new Messaging.Messages.RestaurantChangedMessage(this, CurrentRestaurant));
            }
        }

        /// <summary>
        /// Uses the restaurant's list when there is one, otherwise the two default country codes.
        /// </summary>
        public IList<string> SupportedCountries => CurrentRestaurant?.SupportedCountries ?? _defaultCountries;

        /// <summary>
        /// Indicates the basket associated with the login has been transfered to the login
        /// </summary>
        public bool BasketTransfered { get; set; }

        public string FlyBuyCustomerToken
        {
            // An absent token reads as an empty string rather than null.
            get => _keyValueStore.Get<string>(StoreKey.FlyBuyCustomerToken) ?? String.Empty;
            set
            {
                // Assigning null deletes the stored key instead of storing null.
                if (value != null)
                {
                    _keyValueStore.Store<string>(StoreKey.FlyBuyCustomerToken, value);
                }
                else
                {
                    _keyValueStore.Remove(StoreKey.FlyBuyCustomerToken);
                }
            }
        }

        public IList<string> OrderIdsPendingCheckIn
        {
            // An absent entry reads as a new empty list.
            get => _keyValueStore.Get<IList<string>>(StoreKey.OrdersIdsPendingCheckIn) ?? new List<string>();
            set
            {
                if (value != null)
                {
                    _keyValueStore.Store<IList<string>>(StoreKey.OrdersIdsPendingCheckIn, value);
                }
                else
                {
                    _keyValueStore.Remove(StoreKey.OrdersIdsPendingCheckIn);
                }
            }
        }

        public void AddOrderIdPendingCheckIn(string orderId)
        {
            var orderIds = OrderIdsPendingCheckIn;

            // Duplicate ids are ignored, so each order id is held at most once.
            if (orderIds == null || orderIds.Contains(orderId))
                return;

            orderIds.Add(orderId);
            // The changed list is written back through the setter so the store holds the addition.
            OrderIdsPendingCheckIn = orderIds;
        }

        public void RemoveOrderIdPendingCheckIn(string orderId)
        {
            var orderIds = OrderIdsPendingCheckIn;

            if (orderIds == null || !orderIds.Contains(orderId))
                return;

            orderIds.Remove(orderId);
            // Writes the shortened list back to the store; ids that are not present leave the
            // store untouched.
            OrderIdsPendingCheckIn = orderIds;
        }
        
        /// <summary>
        /// Worked example: with a count from 0 to 10 the banner shows; each view registered while
        /// it shows adds one, so after the view that moves the count from 10 to 11 the banner is
        /// hidden and the count stops growing.
        /// </summary>
        public bool ShowContactlessDeliveryBanner => ContactlessDeliveryBannerViews <= MaxContactlessDeliveryBannerViews;

        public void RegisterContactlessDeliveryBannerViewed()
        {
            if (!ShowContactlessDeliveryBanner)
                return;

            ContactlessDeliveryBannerViews += 1;
        }

        private int ContactlessDeliveryBannerViews
        {
            get => _keyValueStore.Get<int>(StoreKey.ContactlessDeliveryBannerCount);
            set => _keyValueStore.Store(StoreKey.ContactlessDeliveryBannerCount, value);
        }

        public string DeepLinkUrl { get; set; }

        /// <summary>
        /// The state of the last action being performed when validating the basket
        /// </summary>
        public string HandoffInvalidBasketCheck { get; set; }
    }
}
