/*
 * Wraps the Olo client for account, order, favourite and contact operations, keeping the signed-in
 * user in the state manager. Every sign-in path sets CurrentUser on the state manager and calls
 * clearUserCaches, which drops stored guest details and resets the most recent order. Most account
 * calls pass the current user's auth token and expect someone to be signed in. Orders fetched or
 * changed here have their restaurant name processed and are kept in a short-lived in-memory cache
 * keyed by order id.
 */
using AppCore.Configuration;
using AppCore.Data.Entities;
using static AppCore.Data.Entities.KeyValuePair;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.ViewModels.Adapters;
using MvvmCross.Plugin.Messenger;
using MibeRex;
using MibeRex.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using User = AppCore.Data.Entities.User;

namespace AppCore.Services
{
    public class UserService : IUserService
    {
        private readonly IOloClient _client;
        private readonly IStateManager _stateManager;
        private readonly IKeyValueStore _keyValueStore;
        private readonly IAppConfiguration _configuration;
        private readonly IMvxMessenger _messenger;
        private readonly ILoginProviderService _loginProviderService;

        /// <summary>
        /// Cache of orders looked up by id, filled by listing, fetching, firing, cancelling and
        /// curbside calls.
        /// </summary>
        private readonly Caching.MemoryCache<string, OrderStatus> _orderCache;
        

        public User CurrentUser
        {
            get
            {
                return _stateManager.CurrentUser;
            }
        }

        /// <summary>
        /// True only for users whose provider maps to external or native auth; a signed-out user
        /// maps to None and gives false.
        /// </summary>
        public bool UserIsThirdPartyAuthenticated => GetUserProviderType() == LoginProviderType.ExternalAuth || GetUserProviderType() == LoginProviderType.NativeAuth;

        public UserService(IOloClient client, IStateManager stateManager, IKeyValueStore keyValueStore, IClock clock, IAppConfiguration configuration, IMvxMessenger messenger, ILoginProviderService loginProviderService)
        {
            _client = client;
            _stateManager = stateManager;
            _keyValueStore = keyValueStore;
            _configuration = configuration;
            _messenger = messenger;
            _loginProviderService = loginProviderService;

            // The cache uses the injected clock with a five-minute span.
            _orderCache = new Caching.MemoryCache<string, OrderStatus>(clock, TimeSpan.FromMinutes(5.0), 10);
        }

        public async Task Login(string emailAddress, string password)
        {
            // The current basket id, if any, is sent with the credentials; the returned user is
            // tagged with the "olo" provider slug.
            _stateManager.CurrentUser = (await _client.AuthenticateUserAsync(emailAddress, password, _stateManager.CurrentBasket?.Id)).ToAppUser((LoginProviderSlug)"olo");
            clearUserCaches();
        }

        public async Task NativeLogin(User userInfo)
        {
            if (userInfo == null) return;

            // A non-blank email marks the call as a new account, and its details are saved so a
            // later call without an email can reuse them.
            bool newAccount = !String.IsNullOrWhiteSpace(userInfo.EmailAddress);
            if (newAccount)
            {
                _keyValueStore.Store(StoreKey.NativeLoginInfo, userInfo);
            }
            else
            {
                var storedUser = _keyValueStore.Get<User>(StoreKey.NativeLoginInfo);
                // A call without an email but with the same native user id as the saved details
                // takes the saved name and email and is treated as new.
                if (storedUser?.NativeUserId == userInfo.NativeUserId)
                {
                    userInfo.FirstName = storedUser.FirstName;
                    userInfo.LastName = storedUser.LastName;
                    userInfo.EmailAddress = storedUser.EmailAddress;
                    newAccount = true;
                }
            }

            // We want to preserve the guest user's contact number, but only for new guest accounts.
            // Returning guest accounts should not change their contact number, even if a new one is specified.
            var guestUserDetails = _keyValueStore.Get<GuestUserDetails>(StoreKey.GuestUserDetails);
            var contactNumber = guestUserDetails?.ContactNumber;

            // Creates or finds the single sign-on user, sending the guest contact number and the
            // current basket id.
            var user = await _client.CreateOrGetSSOUserAsync(userInfo.FirstName, userInfo.LastName, userInfo.EmailAddress, userInfo.NativeUserId, userInfo.AuthenticationProvider.ToString(), contactNumber, _stateManager.CurrentBasket?.Id);

            // If guest user has returned, retrieved saved user profile details (such as preferred tip)
            if (!newAccount && user != null)
            {
                user = await _client.GetUserAsync(user.AuthToken);
            }

            // A null result leaves the user signed out.
            _stateManager.CurrentUser = (user)?.ToAppUser(userInfo.AuthenticationProvider);

            if (_stateManager.IsUserLoggedIn)
            {
                clearUserCaches();
                // The saved native details are discarded only after a successful sign-in of a new
                // account.
                if (newAccount) _keyValueStore.Remove(StoreKey.NativeLoginInfo);
            }

        }

        public async Task ConvertToAccount(string orderId, string password)
        {
            // Signs the new account in before the most recent order is read and the caches are
            // cleared.
            _stateManager.CurrentUser = (await _client.ConvertGuestToUserAsync(orderId, password)).ToAppUser((LoginProviderSlug)"olo");

            // Read before clearUserCaches resets the most recent order, so it can be put back
            // below when it is the converted order.
            var order = _keyValueStore.GetMostRecentOrder();
            clearUserCaches();

            if (order != null && order.Id == orderId)
                _keyValueStore.UpdateMostRecentOrder(order, _messenger);
        }

        public IFeedbackSubmissionBuilder BuildFeedbackSubmission()
        {
            return _client.BuildFeedbackSubmission();
        }

        public async Task Logout()
        {
            // With no one signed in, no server call is made.
            if (_stateManager.CurrentUser == null)
                return;

            // The server token is removed first; if that call throws, the user stays signed in
            // locally.
            await _client.RemoveAuthenticationTokenAsync(_stateManager.CurrentUser.AuthToken);
            // Clearing the user through the state manager also clears the basket and payment
            // options.
            _stateManager.CurrentUser = null;
            _stateManager.FlyBuyCustomerToken = null;
            clearUserCaches();
        }

        public async Task<IEnumerable<OrderStatus>> ListRecentOrders()
        {
            // Returns null, not an empty list, when no one is signed in.
            if (_stateManager.CurrentUser == null)
                return null;

            var recentOrders = await _client.ListRecentOrdersAsync(_stateManager.CurrentUser.AuthToken);

            foreach (var order in recentOrders)
            {
                order.ProcessRestaurantName(_configuration, o => o.VendorName);
                // Each listed order also refreshes its cache entry, so a following GetOrder can be
                // served from memory.
                _orderCache[order.Id] = order;
            }

            return recentOrders;
        }

        public async Task<DeliveryStatus> GetDeliveryStatus(string orderId)
        {
            return await _client.GetDeliveryStatusAsync(orderId, _stateManager.CurrentUser?.AuthToken);
        }

        public async Task<OrderStatus> GetOrder(string orderId)
        {
            // A cache hit returns without any server call.
            var cachedOrder = _orderCache[orderId];
            if (cachedOrder != null)
                return cachedOrder;


            var order = await _client.GetOrderAsync(orderId);
            order.ProcessRestaurantName(_configuration, o => o.VendorName);
            _orderCache[order.Id] = order;

            return order;
        }

        public async Task<bool> ManualFireOrder(OrderStatus order, DeliveryMode deliveryMode, IList<BindableCustomField> customFields)
        {
            // A null field list is sent as an empty one.
            var manualFireCustomFields = (customFields ?? new List<BindableCustomField>())
                .Select(field => new ManualFireCustomField()
                {
                    Id = field.Id,
                    Value = field.Value
                })
                .ToList();

            var result = await _client.ManualFireOrderByGuid(order.Id, deliveryMode, manualFireCustomFields);
            // The restaurant name is processed before success is checked, so the returned order is
            // read in every case.
            result.Order.ProcessRestaurantName(_configuration, o => o.VendorName);
            if (result.Success)
            {
                // The cache and the stored most recent order are updated only when firing
                // succeeded.
                _orderCache[order.Id] = result.Order;
                var mostRecentOrder = _keyValueStore.GetMostRecentOrder();
                if (mostRecentOrder != null && mostRecentOrder.Id == order.Id)
                {
                    _keyValueStore.UpdateMostRecentOrder(result.Order, _messenger);
                }
            }

            return result.Success;

        }

        public async Task<IEnumerable<Fave>> ListFavorites()
        {
            // Materialised into a list so the name processing changes the same objects that are
            // returned.
            var favorites = (await _client.ListUserFavesAsync(_stateManager.CurrentUser.AuthToken)).ToList();
            foreach (var fave in favorites)
                fave.ProcessRestaurantName(_configuration, f => f.VendorName);

            // Disabled favourites are left out of the result.
            return from fave in favorites where !fave.Disabled select fave;
        }

        public Task DeleteFavorite(long faveId)
        {
            return _client.DeleteFaveAsync(_stateManager.CurrentUser.AuthToken, faveId);
        }

        public async Task<IEnumerable<FaveLocation>> ListFavoriteLocations()
        {
            return (await _client.ListUserFaveLocationsAsync(_stateManager.CurrentUser.AuthToken)).ToList();
        }

        public Task DeleteFavoriteLocation(long vendorId)
        {
            return _client.DeleteFaveLocationAsync(_stateManager.CurrentUser.AuthToken, vendorId);
        }

        public async Task<FaveLocation> SaveRestaurantAsFavoriteLocation(long vendorId)
        {
            // Unlike the neighbouring calls, this one checks for a signed-in user and throws
            // instead.
            if (_stateManager.CurrentUser == null)
                throw new Exception("Cannot save a fave location without being logged in");

            return await _client.CreateFaveLocationAsync(_stateManager.CurrentUser.AuthToken, vendorId.ToString());
        }

        public Task DeleteBillingAccount(long billingAccountId)
        {
            return _client.DeleteBillingAccountAsync(_stateManager.CurrentUser.AuthToken, billingAccountId);
        }

        public async Task CreateAccount(string firstName, string lastName, string emailAddress, string password)
        {
            // Does nothing if someone is already signed in.
            if (_stateManager.CurrentUser != null)
                return;

            var user = await _client.CreateUserAsync(firstName, lastName, emailAddress, password);
            clearUserCaches();

            _stateManager.CurrentUser = user.ToAppUser((LoginProviderSlug)"olo");
        }

        public Task ResetPassword(string emailAddress)
        {
            return _client.StartForgotPasswordAsync(emailAddress);
        }

        public void ClearUser()
        {
            // Same local clean-up as Logout, but without the server call.
            _stateManager.CurrentUser = null;
            _stateManager.FlyBuyCustomerToken = null;
            clearUserCaches();
        }

        public async Task UpdateUserInfo(string firstName, string lastName, string emailAddress)
        {
            // The provider and external token are taken from the current user because the update
            // response is converted with them.
            var currentAuthProvider = CurrentUser.AuthenticationProvider;
            var currentExternalToken = CurrentUser.ExternalAuthenticationProviderToken;
            
            _stateManager.CurrentUser = (await _client.UpdateUserAsync(_stateManager.CurrentUser.AuthToken, firstName, lastName, emailAddress)).ToAppUser(currentAuthProvider, currentExternalToken);
        }

        public Task<string> GetContactDetails()
        {
            return _client.GetContactDetailsAsync(_stateManager.CurrentUser.AuthToken);
        }

        public Task UpdateContactDetails(string contactDetails)
        {
            return _client.UpdateContactDetailsAsync(_stateManager.CurrentUser.AuthToken, contactDetails);
        }

        public Task<ContactOptions> GetContactOptions()
        {
            return _client.GetContactOptionsAsync(_stateManager.CurrentUser.AuthToken);
        }

        public Task UpdateContactOptions(bool optIn, bool followUps, bool upsell, bool emailReceipts)
        {
            return _client.UpdateContactOptionsAsync(_stateManager.CurrentUser.AuthToken, optIn, followUps, upsell, emailReceipts);
        }

        public Task UpdatePassword(string currentPassword, string newPassword)
        {
            return _client.ChangePasswordAsync(_stateManager.CurrentUser.AuthToken, currentPassword, newPassword);
        }

        public Task<Uri> GetExternalLoginUri(LoginProviderSlug provider, string deeplink)
        {
            return _client.GetExternalLoginUriAsync(provider, _stateManager.CurrentBasket?.Id, deeplink);
        }

        public Task<IEnumerable<DeliveryAddress>> ListDeliveryAddresses()
        {
            return _client.ListDeliveryAddressesAsync(_stateManager.CurrentUser.AuthToken);
        }

        public Task DeleteDeliveryAddress(long deliveryAddressId)
        {
            return _client.DeleteDeliveryAddress(this._stateManager.CurrentUser.AuthToken, deliveryAddressId);
        }

        public async Task ExternalLogin(string oloAuthToken, LoginProviderSlug provider, string externalAuthToken)
        {
            var user = await _client.GetUserAsync(oloAuthToken);

            // Caches are cleared before the user is set here, the reverse of Login.
            clearUserCaches();
            _stateManager.CurrentUser = user.ToAppUser(provider, externalAuthToken);
        }

        public async Task<OrderStatus> CancelOrder(string orderId)
        {
            var order = await _client.CancelOrderAsync(orderId);

            // The cancelled order is cached under the given id, and replaces the stored most
            // recent order when that order is the one cancelled.
            _orderCache[orderId] = order;

            var mostRecentOrder = _keyValueStore.GetMostRecentOrder();
            if (mostRecentOrder != null && mostRecentOrder.Id == orderId)
            {
                _keyValueStore.UpdateMostRecentOrder(order, _messenger);
            }

            return order;
        }

        public async Task NotifyOrderingAvailable(long vendorId, string email)
        {
            await _client.NotifyOrderingAvailable(vendorId, email);
        }

        public async Task<IList<LoyaltyReward>> GetOffers(long restaurantId)
        {
            return await _client.GetOffersAsync(restaurantId, CurrentUser.AuthToken);
        }

        public LoginProviderType GetUserProviderType()
        { 
            if (CurrentUser == null) return LoginProviderType.None;
            else return _loginProviderService.GetLoginProviderType(CurrentUser.AuthenticationProvider);
        }

        private void clearUserCaches()
        {
            // Only the stored guest details are removed; NativeLogin reads them before this runs.
            var cachesToClear = new List<StoreKey>()
            {
                StoreKey.GuestUserDetails
            };

            foreach (var key in cachesToClear)
            {
                _keyValueStore.Remove(key);
            }

            // Resetting the most recent order also goes through the messenger.
            _keyValueStore.UpdateMostRecentOrder(null, _messenger);
        }

        public async Task<OrderStatus> NotifyOloCurbsideArrival(string orderId, string checkInMessage = "")
        {
            // The check-in message defaults to an empty string, and the returned order is
            // processed and cached like fetched orders.
            var order = await _client.NotifyCurbsideArrived(orderId, checkInMessage);
            order.ProcessRestaurantName(_configuration, o => o.VendorName);
            _orderCache[order.Id] = order;
            return order;
        }

    }
}
