/*
 * Contract for the ordering API client. Basket and checkout calls come first, then user and order
 * calls, then restaurant and menu lookups, and finally one metrics call. Most basket calls take
 * the basket's string id and return a Basket. User calls take the auth token carried by a returned
 * User. Order and feedback submissions come back as builders rather than tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MibeRex.Entities;

namespace MibeRex
{
    /// <summary>
    /// The ordering API: restaurants and menus, baskets, checkout, users and their orders.
    /// </summary>
    public interface IOloClient
    {
        /// <summary>
        /// Basket and order ids are strings; restaurant, product and option ids are longs.
        /// </summary>
        Task<Basket> CreateBasketAsync(long restaurantId, string authToken, OrderMode mode);
        Task<Basket> CreateBasketFromOrderAsync(string orderId, string authToken, bool ignoreUnavailableProducts);
        Task<Basket> CreateBasketFromFaveAsync(string authToken, long faveId, bool ignoreUnavailableProducts);
        Task<Basket> EditOrderAsync(string orderId);
        /// <summary>
        /// Unlike most basket calls, adding or updating a product returns a BasketProductBatch
        /// rather than a Basket.
        /// </summary>
        Task<BasketProductBatch> AddProductBatchAsync(string basketId, long productId, int quantity, IDictionary<long, int> options, string specialInstructions, IDictionary<long, IList<BasketChoiceCustomField>> customFields, string recipientName);
        /// <summary>
        /// Takes the same arguments as AddProductBatchAsync, with a leading basketProductId.
        /// </summary>
        Task<BasketProductBatch> UpdateProductBatchAsync(long basketProductId, string basketId, long productId, int quantity, IDictionary<long, int> options, string specialInstructions, IDictionary<long, IList<BasketChoiceCustomField>> customFields, string recipientName);
        Task<Basket> RemoveProductAsync(long basketProductId, string basketId);
        Task<Basket> AddProductByExternalReferenceAsync(string basketId, string code);
        Task<Basket> SetTipAsync(string basketId, decimal amount);
        Task<Basket> ApplyCouponAsync(string basketId, string couponCode);
        Task<Basket> RemoveCouponAsync(string basketId);
        Task<Fave> CreateFaveFromBasketAsync(string authToken, string basketId, string name);
        /// <summary>
        /// Returns a builder synchronously; the order is sent only by the builder's SubmitAsync.
        /// </summary>
        IOrderSubmissionBuilder BuildOrderSubmission(string basketId);
        Task<IEnumerable<BillingScheme>> GetBillingSchemesAsync(string basketId);
        Task<BillingScheme> GetBillingSchemeAsync(string basketId, long billingSchemeId);
        Task<BillingBalance> GetCardBalanceAsync(string basketId, long billingSchemeId, string cardNumber, string pin);
        Task<BinValidation> CheckCardPinRequiredAsync(long billingSchemeId, string cardNumber);
        Task<Basket> SetWantedTimeAsync(string basketId, DateTime localWantedTime);
        Task<Basket> SetWantedAsapAsync(string basketId);
        Task<Basket> SetWantedManualFireAsync(string basketId);
        Task<Basket> SetPickupAsync(string basketId);
        Task<Basket> SetCurbsideAsync(string basketId);
        Task<Basket> SetDriveThruAsync(string basketId);
        Task<Basket> SetDineInAsync(string basketId);
        /// <summary>
        /// The existing and new address setters, for delivery and for dispatch, all take the same
        /// DeliveryAddress type, so only the method chosen tells them apart.
        /// </summary>
        Task<Basket> SetExistingDeliveryAddressAsync(string basketId, DeliveryAddress address);
        Task<Basket> SetDeliveryAddressAsync(string basketId, DeliveryAddress address);
        Task<Basket> SetExistingDispatchAddressAsync(string basketId, DeliveryAddress address);
        Task<Basket> SetDispatchAddressAsync(string basketId, DeliveryAddress address);
        Task<Basket> SetCustomFieldAsync(string basketId, long customFieldId, string value);
        Task<Basket> RemoveCustomFieldAsync(string basketId, long customFieldId);
        /// <summary>
        /// Returns a BasketValidation rather than a Basket; both flags are set per call.
        /// </summary>
        Task<BasketValidation> ValidateBasketAsync(string basketId, bool validateWithPos, bool checkUpsell);
        Task<Basket> GetBasketAsync(string basketId);
        /// <summary>
        /// These loyalty calls return tasks despite lacking the Async suffix, so they must still be
        /// awaited, as must Transfer, ManualFireOrderByGuid and the other unsuffixed calls below.
        /// </summary>
        Task<IEnumerable<LoyaltyScheme>> GetLoyaltySchemes(string basketId, string authToken);
        Task<IEnumerable<LoyaltyScheme>> CreateLoyaltyMembership(string basketId, string membershipNumber, long schemeId, string authToken);
        Task<IEnumerable<LoyaltyReward>> GetQualifyingRewards(string basketId, string authToken, long membershipId);
        Task<IEnumerable<LoyaltyReward>> GetAppliedRewards(string basketId, long membershipId);
        Task<Basket> UnApplyReward(string basketId, long rewardId);
        Task<Basket> ApplyRewards(string basketId, long membershipId, List<string> references);
        Task<Basket> AddUpsellItemsAsync(string basketId, List<BasketUpsellItem> items);
        Task<BasketTransferResult> Transfer(string basketId, long toVendorId);

        /// <summary>
        /// The basketId goes with the credentials, and the returned User supplies the AuthToken
        /// that the user calls below take.
        /// </summary>
        Task<User> AuthenticateUserAsync(string emailAddress, string password, string basketId);
        Task<User> CreateOrGetSSOUserAsync(string firstName, string lastName, string emailAddress, string nativeUserId, string provider, string contactNumber, string basketId);
        Task<User> GetUserAsync(string authToken);
        Task<User> ConvertGuestToUserAsync(string orderId, string password);
        /// <summary>
        /// Returns a builder synchronously, like BuildOrderSubmission; nothing is sent until its
        /// SubmitAsync.
        /// </summary>
        IFeedbackSubmissionBuilder BuildFeedbackSubmission();
        Task RemoveAuthenticationTokenAsync(string authToken);
        Task<IEnumerable<OrderStatus>> ListRecentOrdersAsync(string authToken);
        Task<DeliveryStatus> GetDeliveryStatusAsync(string orderId, string authToken);
        Task<OrderStatus> GetOrderAsync(string orderId);
        Task<ManualFireResult> ManualFireOrderByGuid(string orderId, DeliveryMode deliveryMode, List<ManualFireCustomField> customFields);
        Task<IEnumerable<Fave>> ListUserFavesAsync(string authToken);
        Task DeleteFaveAsync(string authToken, long faveId);
        Task<IEnumerable<FaveLocation>> ListUserFaveLocationsAsync(string authToken);
        Task DeleteFaveLocationAsync(string authToken, long vendorId);
        /// <summary>
        /// vendorId is a string here, while DeleteFaveLocationAsync takes it as a long.
        /// </summary>
        Task<FaveLocation> CreateFaveLocationAsync(string authToken, string vendorId);
        Task DeleteBillingAccountAsync(string authToken, long billingAccountId);
        Task<User> CreateUserAsync(string firstName, string lastName, string emailAddress, string password);
        Task StartForgotPasswordAsync(string emailAddress);
        Task<User> UpdateUserAsync(string authToken, string firstName, string lastName, string emailAddress);
        /// <summary>
        /// Contact details are read and written as a single string.
        /// </summary>
        Task<string> GetContactDetailsAsync(string authToken);
        Task UpdateContactDetailsAsync(string authToken, string contactDetails);
        Task<ContactOptions> GetContactOptionsAsync(string authToken);
        /// <summary>
        /// Sets all four contact preferences in one call, so each must be supplied, not only the
        /// one being changed.
        /// </summary>
        Task UpdateContactOptionsAsync(string authToken, bool optIn, bool followUps, bool upsell, bool emailReceipts);
        Task ChangePasswordAsync(string authToken, string currentPassword, string newPassword);
        Task<Uri> GetExternalLoginUriAsync(LoginProviderSlug provider, string basketId, string deeplink);
        Task<IEnumerable<DeliveryAddress>> ListDeliveryAddressesAsync(string authToken);
        Task DeleteDeliveryAddress(string authToken, long deliveryAddressId);
        Task<OrderStatus> CancelOrderAsync(string orderId);
        Task NotifyOrderingAvailable(long vendorId, string email);
        Task<IList<LoyaltyReward>> GetOffersAsync(long restaurantId, string authToken);
        Task<OrderStatus> NotifyCurbsideArrived(string orderId, string checkInMessage);

        Task<Brand> GetBrand();
        Task<Restaurant> GetRestaurantAsync(long restaurantId);
        Task<Restaurant> GetRestaurantBySlugAsync(string slug);
        /// <summary>
        /// The same radius and limit parameters apply whether the search is by address text or by
        /// latitude and longitude.
        /// </summary>
        Task<IEnumerable<Restaurant>> GetRestaurantsNearAddressAsync(string address, int radius, int limit);
        Task<IEnumerable<Restaurant>> GetRestaurantsNearAsync(double latitude, double longitude, int radius, int limit);
        Task<IEnumerable<Category>> GetMenuAsync(long restaurantId, string basketId);
        /// <summary>
        /// The shallow variant takes a basket id and the deep one does not.
        /// </summary>
        Task<IEnumerable<OptionGroup>> GetProductOptionGroupsShallowAsync(long productId, string basketId);
        Task<IEnumerable<OptionGroup>> GetProductOptionGroupsDeepAsync(long productId);
        Task<IEnumerable<OptionGroup>> GetNestedOptionGroupsAsync(long optionId, string basketId);
        Task<OptionGroup> GetOptionGroup(long optionGroupId, string basketId);
        Task<IEnumerable<MenuItemLabelDisclaimer>> GetMenuItemLabelDisclaimersAsync(long restaurantId);
        /// <summary>
        /// time is nullable, so coverage can be checked without giving a specific time.
        /// </summary>
        Task<DeliveryAvailability> CheckDeliveryCoverageAsync(long restaurantId, DeliveryAddress address, DeliveryMode mode, TimeMode timeMode, DateTime? time);
        Task<IList<RestaurantCalendar>> GetRestaurantCalendarAsync(long restaurantId, DateTime startDate, DateTime endDate);

        /// <summary>
        /// Returns a plain Task with no result, so awaiting it only signals completion or failure.
        /// </summary>
        Task LogMetrics(string source, List<TimedMetric> metrics);
    }
}
