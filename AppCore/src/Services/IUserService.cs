/*
 * Covers the customer's account: password, native and external login and logout, account creation
 * and profile updates, contact preferences, favorites, saved delivery addresses and billing
 * accounts. It also covers recent orders, delivery status, cancellation, curbside arrival, offers
 * and feedback. Almost every member is asynchronous. The exceptions are CurrentUser,
 * UserIsThirdPartyAuthenticated, ClearUser, BuildFeedbackSubmission and GetUserProviderType.
 * External login uses two methods: GetExternalLoginUri takes a provider and an optional deeplink,
 * and ExternalLogin takes an auth token, the same provider type and the external provider's token.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using MibeRex;
using MibeRex.Entities;
using AppCore.Data.Entities;
using AppCore.ViewModels.Adapters;
using User = AppCore.Data.Entities.User;

namespace AppCore.Services
{
    public interface IUserService
    {
        User CurrentUser { get; }
        bool UserIsThirdPartyAuthenticated { get; }

        Task Login(string emailAddress, string password);
        Task NativeLogin(User userInfo);
        Task Logout();

        Task<IEnumerable<OrderStatus>> ListRecentOrders();
        Task<DeliveryStatus> GetDeliveryStatus(string orderId);
        Task<OrderStatus> GetOrder(string orderId);
        /// <summary>
        /// Takes the order, the delivery mode and the bound custom field values, and reports the
        /// outcome as a bool.
        /// </summary>
        Task<bool> ManualFireOrder(OrderStatus order, DeliveryMode deliveryMode, IList<BindableCustomField> customFields);
        Task<IEnumerable<Fave>> ListFavorites();
        Task DeleteFavorite(long faveId);
        Task DeleteBillingAccount(long billingAccountId);

        Task CreateAccount(string firstName, string lastName, string emailAddress, string password);
        Task ResetPassword(string emailAddress);
        /// <summary>
        /// ClearUser is synchronous, while Logout returns a task.
        /// </summary>
        void ClearUser();
        Task ConvertToAccount(string orderId, string password);
        /// <summary>
        /// Returns an IFeedbackSubmissionBuilder instead of taking feedback values directly.
        /// </summary>
        IFeedbackSubmissionBuilder BuildFeedbackSubmission();
        Task UpdateUserInfo(string firstName, string lastName, string emailAddress);
        Task<string> GetContactDetails();
        Task UpdateContactDetails(string contactDetails);
        Task<ContactOptions> GetContactOptions();
        Task UpdateContactOptions(bool optIn, bool followUps, bool upsell, bool emailReceipts);
        Task UpdatePassword(string currentPassword, string newPassword);
        Task<Uri> GetExternalLoginUri(LoginProviderSlug provider, string deeplink = null);
        Task ExternalLogin(string oloAuthToken, LoginProviderSlug provider, string externalAuthToken);
        Task<IEnumerable<DeliveryAddress>> ListDeliveryAddresses();
        Task DeleteDeliveryAddress(long deliveryAddressId);
        Task<OrderStatus> CancelOrder(string orderId);
        Task<IEnumerable<FaveLocation>> ListFavoriteLocations();
        Task DeleteFavoriteLocation(long vendorId);
        Task<FaveLocation> SaveRestaurantAsFavoriteLocation(long vendorId);
        Task NotifyOrderingAvailable(long vendorId, string email);
        Task<IList<LoyaltyReward>> GetOffers(long restaurantId);
        LoginProviderType GetUserProviderType();
        /// <summary>
        /// The check-in message is optional, so callers may pass only the order id.
        /// </summary>
        Task<OrderStatus> NotifyOloCurbsideArrival(string orderId, string checkInMessage = "");
    }
}
