/*
 * Declares the operations on the current basket: creating it from a restaurant, an order or a
 * fave, and adding, updating and removing products. It also sets tip, coupon, wanted time, handoff
 * mode and custom fields, and handles billing and loyalty lookups, upsells, offers, transfer and
 * validation. Most calls return Task; CloseBasket, BuildOrderSubmission and GetBindableCustomFees
 * are synchronous.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppCore.Data.Entities;
using AppCore.ViewModels.Adapters;
using MibeRex.Entities;
using System.Threading;
using MibeRex;

namespace AppCore.Services
{
    public interface IBasketService
    {
        Basket CurrentBasket { get; }

        SemaphoreSlim WarningSemaphore { get; }

        Task CreateBasket(long restaurantId, OrderMode mode = null);

        Task CreateBasketWithHandOff(long restaurantId, OrderMode mode = null);

        Task CreateBasketFromOrder(string orderId);

        Task CreateBasketFromFave(long faveId);

        Task EditOrder(string orderId);

        /// <summary>
        /// Options, special instructions, custom fields and recipient name are optional and default
        /// to null.
        /// </summary>
        Task AddProductToBasket(long restaurantId, long productId, int quantity, IList<OptionSelectionItem> options = null, string specialInstructions = null, IList<CustomFieldValue> customFields = null, string recipientName = null);

        Task AddScannedProductToBasket(string code, long restaurantId);

        /// <summary>
        /// Unlike adding, updating takes options and special instructions without defaults, so
        /// callers must pass them, even as null.
        /// </summary>
        Task UpdateBasketProduct(long basketProductId, long productId, int quantity, IList<OptionSelectionItem> options, string specialInstructions, IList<CustomFieldValue> customFields = null, string recipientName = null);

        Task RemoveBasketProduct(long basketProductId);

        Task SetTip(decimal amount);

        Task ApplyCoupon(string couponCode);

        Task RemoveCoupon();

        Task<Fave> SaveOrderAsFavorite(string orderId, string name);

        Task<IList<BillingScheme>> GetBillingSchemes();

        Task<BillingScheme> GetBillingScheme(long id);

        /// <summary>
        /// The PIN is optional and defaults to null.
        /// </summary>
        Task<BillingBalance> GetCardBalance(long id, string cardNumber, string pin = null);

        Task<BinValidation> CheckCardPinRequired(long billingSchemeId, string cardNumber);

        IOrderSubmissionBuilder BuildOrderSubmission();
        
        Task SetWantedTime(DateTime localWantedTime);

        Task SetWantedAsap();

        Task SetWantedManualFire();

        Task SetPickupMode();

        Task SetCurbsideMode();

        Task SetDriveThruMode();

        Task SetDineInMode();

        Task SetDeliveryMode(DeliveryAddress deliveryAddress);

        Task SetDispatchMode(DeliveryAddress deliveryAddress);

        Task SetCustomField(long customFieldId, string customFieldValue);

        Task RemoveCustomField(long customFieldId);

        void CloseBasket();

        /// <summary>
        /// Both flags default to true, so a plain call validates with the POS and checks upsells.
        /// </summary>
        Task<BasketValidation> ValidateBasket(bool validateWithPos = true, bool checkUpsells = true);

        Task<IList<LoyaltyScheme>> GetLoyaltySchemes();

        Task<IList<LoyaltyScheme>> CreateLoyaltyMembership(long schemeId, string membershipNumber);

        Task<IList<LoyaltyReward>> GetQualifyingLoyaltyRewards(long membershipId);

        Task<IList<LoyaltyReward>> GetAppliedLoyaltyRewards(long membershipId);

        /// <summary>
        /// Rewards to apply are given as string ids, while rewards to unapply are given as long
        /// ids.
        /// </summary>
        Task ModifyRewards(long membershipId, List<string> rewardsToApply, List<long> rewardsToUnApply);

        Task RemoveAllRewards();

        Task AddUpsells(IList<BindableUpsellItem> items);

        Task<BasketTransferResult> Transfer(long toVendorId);
        
        Task ApplyOffer(LoyaltyReward offer, long restaurantId);

        Task RefreshBasket();

        /// <summary>
        /// The fees argument defaults to null when omitted.
        /// </summary>
        IList<BindableCustomFees> GetBindableCustomFees(IEnumerable<CustomFees> customFees = null);
    }
}
