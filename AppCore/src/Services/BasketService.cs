/*
 * Keeps the app's one open basket, held by the state manager, in step with the ordering API. Most
 * methods that change the basket send the current basket's id to the client, store the basket that
 * comes back as the new current basket, and then run ProcessBasketWarnings. That method publishes
 * any warning-category validation messages through the messenger. A static one-slot semaphore lets
 * only one warning message be outstanding, and the message's callback releases it. The
 * add-product, scan and offer methods create a basket on demand, applying the stored handoff
 * selection for delivery and time mode; most other methods read CurrentBasket.Id and so need an
 * open basket.
 */
using Humanizer;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using MibeRex;
using MibeRex.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppCore.Data.Entities;
using AppCore.Data.Exceptions;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Messaging.Messages;
using AppCore.ViewModels.Adapters;

namespace AppCore.Services
{
    public class BasketService : IBasketService
    {
        private readonly IOloClient _client;
        private readonly IStateManager _stateManager;
        private readonly IMvxMessenger _messenger;
        private readonly ILogger _logger;
        private readonly IAnalyticsDispatcher _analytics;
        /// <summary>
        /// Static, so one semaphore gates warnings for every BasketService instance; with a count
        /// of 1 only one warning message is outstanding at a time, and the next WaitAsync waits
        /// until the previous message's release callback runs.
        /// </summary>
        private static SemaphoreSlim _warningSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Reads through to the state manager; this service keeps no basket of its own, so a basket
        /// set on the state manager by other code is seen here at once.
        /// </summary>
        public Basket CurrentBasket => _stateManager.CurrentBasket;
        /// <summary>
        /// Exposed so message handlers or other callers can wait on or release the same gate that
        /// ProcessBasketWarnings uses.
        /// </summary>
        public SemaphoreSlim WarningSemaphore => _warningSemaphore;

        public BasketService(IOloClient client, IStateManager stateManager, IMvxMessenger messenger, ILogger logger,
            IAnalyticsDispatcher analytics)
        {
            _client = client;
            _stateManager = stateManager;
            _messenger = messenger;
            _logger = logger;
            _analytics = analytics;
        }

        /// <summary>
        /// Replaces any current basket with a fresh one, defaulting to order-ahead mode. The user's
        /// token is sent only when logged in (null for guests), and the transferred flag that
        /// Transfer sets is cleared. Warnings are not processed here.
        /// </summary>
        public async Task CreateBasket(long restaurantId, OrderMode mode = null)
        {
            mode = mode ?? (OrderMode)"orderahead";
            var authToken = _stateManager.IsUserLoggedIn ? _stateManager.CurrentUser.AuthToken : null;
            _stateManager.CurrentBasket = await _client.CreateBasketAsync(restaurantId, authToken, mode);
            _stateManager.BasketTransfered = false;
        }

        /// <summary>
        /// Creates the basket, then applies the stored handoff selection. Mode and time are set in
        /// separate try blocks, so a failure setting the delivery mode still lets the time mode be
        /// tried. Neither failure removes the created basket; failures are only logged as analytics
        /// events and not rethrown.
        /// </summary>
        public async Task CreateBasketWithHandOff(long restaurantId, OrderMode mode = null)
        {
            mode = mode ?? (OrderMode)"orderahead";
            await CreateBasket(restaurantId, mode);
            // A null selection makes both calls below throw, and the catch blocks turn each throw
            // into an analytics event.
            var handoffSelections = _stateManager.CurrentHandoffSelection;
            try
            {
                await SetBasketDeliveryMode(handoffSelections, restaurantId);
            }
            catch
            {
                _analytics.LogEvent("BasketCreationError", "Bad Handoff Selection",
                    _stateManager.CurrentBasket?.Id);
            }

            try
            {
                await SetBasketTimeMode(handoffSelections);
            }
            catch
            {
                _analytics.LogEvent("BasketCreationError", "Bad TimeMode Selection",
                    _stateManager.CurrentBasket?.Id);
            }
        }

        /// <summary>
        /// Requires login because the order is copied into a basket under the user's token. The
        /// third argument is false here, whereas SaveOrderAsFavorite passes true for a basket it
        /// never makes current.
        /// </summary>
        public async Task CreateBasketFromOrder(string orderId)
        {
            if (!_stateManager.IsUserLoggedIn)
                throw new Exception("Cannot re-order a past order without being logged in");

            _stateManager.CurrentBasket = await _client.CreateBasketFromOrderAsync(orderId,
                _stateManager.CurrentUser.AuthToken, false);
            _stateManager.BasketTransfered = false;

            await ProcessBasketWarnings();
        }

        /// <summary>
        /// Same pattern as CreateBasketFromOrder but seeded from a saved fave; this client call
        /// takes the token before the id.
        /// </summary>
        public async Task CreateBasketFromFave(long faveId)
        {
            if (!_stateManager.IsUserLoggedIn)
                throw new Exception("Cannot order from a fave without being logged in");

            _stateManager.CurrentBasket = await _client.CreateBasketFromFaveAsync(_stateManager.CurrentUser.AuthToken,
                faveId, false);
            _stateManager.BasketTransfered = false;

            await ProcessBasketWarnings();
        }

        /// <summary>
        /// Loads an existing order into the current basket for editing; there is no login check
        /// here, and the BasketTransfered flag is left as it was.
        /// </summary>
        public async Task EditOrder(string orderId)
        {
            _stateManager.CurrentBasket = await _client.EditOrderAsync(orderId);

            await ProcessBasketWarnings();
        }

        /// <summary>
        /// When no basket is open, one is created with the stored handoff selection, so
        /// restaurantId is used only in that case. The product is then added to whichever basket is
        /// current, even one for another restaurant.
        /// </summary>
        public async Task AddProductToBasket(long restaurantId, long productId, int quantity,
            IList<OptionSelectionItem> options = null, string specialInstructions = null,
            IList<CustomFieldValue> customFields = null, string recipientName = null)
        {
            if (CurrentBasket == null)
            {
                await CreateBasketWithHandOff(restaurantId).ConfigureAwait(false);
            }

            // Options become an id-to-quantity map. Null options send null, and duplicate option
            // ids make ToDictionary throw ArgumentException before any call is made.
            var optionQuantityPairs = options?.ToDictionary(k => k.Id, v => v.Quantity);
            var batchResult = await _client.AddProductBatchAsync(CurrentBasket.Id, productId, quantity,
                    optionQuantityPairs, specialInstructions, ProcessCustomFields(customFields), recipientName)
                .ConfigureAwait(false);
            // Throws on batch errors before the basket is replaced, so a failed add leaves the
            // stored basket unchanged and skips warning processing.
            ProcessBasketBatch(batchResult);

            await ProcessBasketWarnings();
        }

        public async Task UpdateBasketProduct(long basketProductId, long productId, int quantity,
            IList<OptionSelectionItem> options, string specialInstructions,
            IList<CustomFieldValue> customFields = null, string recipientName = null)
        {
            // A quantity of zero is handled as a removal rather than an update; any other value,
            // including a negative one, goes to the client as is.
            if (quantity == 0)
            {
                await RemoveBasketProduct(basketProductId).ConfigureAwait(false);
            }
            else
            {
                // Unlike AddProductToBasket, this path does not null-check options, so callers
                // must pass a list (empty for none). Duplicate option ids throw here too.
                var batchResult = await _client.UpdateProductBatchAsync(
                    basketProductId,
                    CurrentBasket.Id,
                    productId,
                    quantity,
                    options.ToDictionary(k => k.Id, v => v.Quantity),
                    specialInstructions,
                    ProcessCustomFields(customFields),
                    recipientName).ConfigureAwait(false);

                ProcessBasketBatch(batchResult);

                await ProcessBasketWarnings();
            }
        }

        /// <summary>
        /// Only the first error's message reaches the user; for example, a batch with two errors
        /// throws with Errors[0].Message alone. With no errors, the returned basket becomes
        /// current.
        /// </summary>
        private void ProcessBasketBatch(BasketProductBatch batchResult)
        {
            if (batchResult.Errors.Any())
                throw new UserFacingException(batchResult.Errors[0].Message);

            _stateManager.CurrentBasket = batchResult.Basket;
        }

        /// <summary>
        /// Requires an open basket. Returns at once when there are no validation messages or none
        /// in the Warning category, so the semaphore is taken only when something will be
        /// published.
        /// </summary>
        private async Task ProcessBasketWarnings()
        {
            if (CurrentBasket.ValidationMessages == null ||
                !CurrentBasket.ValidationMessages.Any(vm => vm.Category == "Warning"))
                return;

            // Warning texts are joined with a blank line between them, so two warnings "A" and "B"
            // become "A\n\nB"; messages in other categories are left out.
            var message = string.Join("\n\n",
                CurrentBasket.ValidationMessages.Where(vm => vm.Category == "Warning").Select(vm => vm.Message)
                    .ToArray());
            // Waits for any earlier warning to be released, so the caller's basket operation does
            // not complete until that earlier message has been handled. The release for this
            // warning is handed to the message below.
            await WarningSemaphore.WaitAsync();

            // The subscriber must invoke the callback once the warning is dealt with; until it
            // does, every later call that has warnings waits at WaitAsync.
            _messenger.Publish(new BasketValidationWarningMessage(this, message, () => WarningSemaphore.Release()));
        }

        public async Task RemoveBasketProduct(long basketProductId)
        {
            _stateManager.CurrentBasket = await _client.RemoveProductAsync(basketProductId, CurrentBasket.Id);

            await ProcessBasketWarnings();
        }

        /// <summary>
        /// Blank or whitespace codes are rejected before any basket is created. A missing basket is
        /// created in scan-and-pay mode with the stored handoff selection, and the product is then
        /// added by its external reference code.
        /// </summary>
        public async Task AddScannedProductToBasket(string code, long restaurantId)
        {
            if (string.IsNullOrWhiteSpace(code))
                throw new Exception("This is not a valid code");

            if (_stateManager.CurrentBasket == null)
                await CreateBasketWithHandOff(restaurantId, (OrderMode)"scanandpay");

            _stateManager.CurrentBasket =
                await _client.AddProductByExternalReferenceAsync(_stateManager.CurrentBasket.Id, code);

            await ProcessBasketWarnings();
        }

        public async Task SetTip(decimal amount)
        {
            _stateManager.CurrentBasket = await _client.SetTipAsync(CurrentBasket.Id, amount);

            await ProcessBasketWarnings();
        }

        /// <summary>
        /// Coupons are refused while the basket has any applied rewards, so rewards must be
        /// removed, for example with RemoveAllRewards, before a coupon can be applied.
        /// </summary>
        public async Task ApplyCoupon(string couponCode)
        {
            if (!_stateManager.CurrentBasket.AppliedRewards.IsNullOrEmpty())
            {
                throw new Exception("Coupon could not be applied.");
            }

            _stateManager.CurrentBasket = await _client.ApplyCouponAsync(CurrentBasket.Id, couponCode);

            await ProcessBasketWarnings();
        }

        public async Task RemoveCoupon()
        {
            _stateManager.CurrentBasket = await _client.RemoveCouponAsync(CurrentBasket.Id);

            await ProcessBasketWarnings();
        }

        /// <summary>
        /// Builds a separate basket from the order only to create the fave. CurrentBasket is not
        /// touched; the temporary basket's id is only passed on to CreateFaveFromBasketAsync.
        /// </summary>
        public async Task<Fave> SaveOrderAsFavorite(string orderId, string name)
        {
            if (!_stateManager.IsUserLoggedIn)
                throw new Exception("Cannot save a fave without being logged in");

            var faveBasket = await _client.CreateBasketFromOrderAsync(orderId,
                _stateManager.CurrentUser.AuthToken, true);
            return await _client.CreateFaveFromBasketAsync(_stateManager.CurrentUser.AuthToken, faveBasket.Id, name);
        }

        /// <summary>
        /// With no open basket, a null id is passed to the builder rather than throwing here.
        /// </summary>
        public IOrderSubmissionBuilder BuildOrderSubmission()
        {
            return _client.BuildOrderSubmission(CurrentBasket?.Id);
        }

        /// <summary>
        /// The billing lookups below need an open basket; the schemes are copied into a list.
        /// </summary>
        public async Task<IList<BillingScheme>> GetBillingSchemes()
        {
            return (await _client.GetBillingSchemesAsync(CurrentBasket.Id)).ToList();
        }

        public async Task<BillingScheme> GetBillingScheme(long id)
        {
            return await _client.GetBillingSchemeAsync(CurrentBasket.Id, id);
        }

        public async Task<BillingBalance> GetCardBalance(long id, string cardNumber, string pin = null)
        {
            return await _client.GetCardBalanceAsync(CurrentBasket.Id, id, cardNumber, pin);
        }

        /// <summary>
        /// The only billing lookup that needs no basket; it goes by billing scheme and card number
        /// alone.
        /// </summary>
        public async Task<BinValidation> CheckCardPinRequired(long billingSchemeId, string cardNumber)
        {
            return await _client.CheckCardPinRequiredAsync(billingSchemeId, cardNumber);
        }

        public async Task SetWantedTime(DateTime localWantedTime)
        {
            _stateManager.CurrentBasket = await _client.SetWantedTimeAsync(CurrentBasket.Id, localWantedTime);

            await ProcessBasketWarnings();
        }

        public async Task SetWantedAsap()
        {
            _stateManager.CurrentBasket = await _client.SetWantedAsapAsync(CurrentBasket.Id);

            await ProcessBasketWarnings();
        }

        public async Task SetWantedManualFire()
        {
            _stateManager.CurrentBasket = await _client.SetWantedManualFireAsync(CurrentBasket.Id);

            await ProcessBasketWarnings();
        }

        /// <summary>
        /// Each handoff-mode setter stores the server's response as the basket and then processes
        /// warnings. SetBasketDeliveryMode picks one of them from the stored selection.
        /// </summary>
        public async Task SetPickupMode()
        {
            _stateManager.CurrentBasket = await _client.SetPickupAsync(CurrentBasket.Id);

            await ProcessBasketWarnings();
        }
        
        public async Task SetCurbsideMode()
        {
            _stateManager.CurrentBasket = await _client.SetCurbsideAsync(CurrentBasket.Id);

            await ProcessBasketWarnings();
        }

        public async Task SetDriveThruMode()
        {
            _stateManager.CurrentBasket = await _client.SetDriveThruAsync(CurrentBasket.Id);

            await ProcessBasketWarnings();
        }

        public async Task SetDineInMode()
        {
            _stateManager.CurrentBasket = await _client.SetDineInAsync(CurrentBasket.Id);

            await ProcessBasketWarnings();
        }

        /// <summary>
        /// An address Id of 0 marks a new address that is sent in full; any other id selects a
        /// saved address through the existing-address call. SetDispatchMode follows the same rule.
        /// </summary>
        public async Task SetDeliveryMode(DeliveryAddress deliveryAddress)
        {
            if (deliveryAddress.Id != 0)
                _stateManager.CurrentBasket =
                    await _client.SetExistingDeliveryAddressAsync(CurrentBasket.Id, deliveryAddress);
            else
                _stateManager.CurrentBasket =
                    await _client.SetDeliveryAddressAsync(CurrentBasket.Id, deliveryAddress);

            await ProcessBasketWarnings();
        }

        public async Task SetDispatchMode(DeliveryAddress deliveryAddress)
        {
            if (deliveryAddress.Id != 0)
                _stateManager.CurrentBasket =
                    await _client.SetExistingDispatchAddressAsync(CurrentBasket.Id, deliveryAddress);
            else
                _stateManager.CurrentBasket =
                    await _client.SetDispatchAddressAsync(CurrentBasket.Id, deliveryAddress);

            await ProcessBasketWarnings();
        }

        public async Task SetCustomField(long customFieldId, string customFieldValue)
        {
            _stateManager.CurrentBasket =
                await _client.SetCustomFieldAsync(CurrentBasket.Id, customFieldId, customFieldValue);

            await ProcessBasketWarnings();
        }

        public async Task RemoveCustomField(long customFieldId)
        {
            _stateManager.CurrentBasket =
                await _client.RemoveCustomFieldAsync(CurrentBasket.Id, customFieldId);

            await ProcessBasketWarnings();
        }

        /// <summary>
        /// Only clears the stored reference and makes no client call. Methods that read
        /// CurrentBasket.Id fail until a basket is created again.
        /// </summary>
        public void CloseBasket()
        {
            _stateManager.CurrentBasket = null;
        }

        /// <summary>
        /// Not async, so a missing basket throws straight to the caller rather than through the
        /// returned task. The task itself comes from the client and is not awaited here.
        /// </summary>
        public Task<BasketValidation> ValidateBasket(bool validateWithPos = true, bool checkUpsell = true)
        {
            if (_stateManager.CurrentBasket == null)
                throw new Exception("There is no open basket");

            return _client.ValidateBasketAsync(CurrentBasket.Id, validateWithPos, checkUpsell);
        }

        /// <summary>
        /// Fetches the current basket again by id, picking up changes made elsewhere, then runs the
        /// warning check again.
        /// </summary>
        public async Task RefreshBasket()
        {
            _stateManager.CurrentBasket = await _client.GetBasketAsync(_stateManager.CurrentBasket.Id);

            await ProcessBasketWarnings();
        }

        /// <summary>
        /// The loyalty calls use the current user's auth token, so a user must be set. A null
        /// client result is returned as null rather than as an empty list.
        /// </summary>
        public async Task<IList<LoyaltyScheme>> GetLoyaltySchemes()
        {
            var loyaltySchemes =
                await _client.GetLoyaltySchemes(CurrentBasket.Id, _stateManager.CurrentUser.AuthToken);

            return loyaltySchemes?.ToList();
        }

        public async Task<IList<LoyaltyScheme>> CreateLoyaltyMembership(long schemeId, string membershipNumber)
        {
            var loyaltySchemes = await _client.CreateLoyaltyMembership(CurrentBasket.Id, membershipNumber, schemeId,
                _stateManager.CurrentUser.AuthToken);

            return loyaltySchemes?.ToList();
        }

        public async Task<IList<LoyaltyReward>> GetQualifyingLoyaltyRewards(long membershipId)
        {
            var loyaltyRewards =
                await _client.GetQualifyingRewards(CurrentBasket.Id, _stateManager.CurrentUser.AuthToken, membershipId);

            return loyaltyRewards?.ToList();
        }

        public async Task<IList<LoyaltyReward>> GetAppliedLoyaltyRewards(long membershipId)
        {
            var loyaltyRewards = await _client.GetAppliedRewards(CurrentBasket.Id, membershipId);

            return loyaltyRewards?.ToList();
        }

        /// <summary>
        /// Rewards are unapplied before new ones are applied, so the apply call runs against the
        /// basket as it stands after the removals. With both lists empty, only the warning check
        /// runs.
        /// </summary>
        public async Task ModifyRewards(long membershipId, List<string> rewardsToApply, List<long> rewardsToUnapply)
        {
            // Unapply calls run one after another. Both lists must be non-null.
            var rewardsUnapplyTask = new List<Task<Basket>>();
            foreach (var rewardId in rewardsToUnapply)
            {
                rewardsUnapplyTask.Add(Task.FromResult(await _client.UnApplyReward(CurrentBasket.Id, rewardId)));
            }
            
            if (rewardsUnapplyTask.Any())
            {
                // WhenAll keeps the input order, so the kept basket is the response for the last
                // id in rewardsToUnapply, which is also the last call to finish.
                var results = await Task.WhenAll(rewardsUnapplyTask);
                if (results.Any())
                    _stateManager.CurrentBasket = results.Last();
            }
            
            // An empty list skips the call; otherwise all references are applied in one request.
            if (rewardsToApply.Any())
                _stateManager.CurrentBasket =
                    await _client.ApplyRewards(CurrentBasket.Id, membershipId, rewardsToApply);

            await ProcessBasketWarnings();
        }

        /// <summary>
        /// Like AddProductToBasket, this creates a basket from the handoff selection only when none
        /// is open. It then applies the offer's single reference under the offer's membership.
        /// </summary>
        public async Task ApplyOffer(LoyaltyReward offer, long restaurantId)
        {
            if (CurrentBasket == null)
            {
                await CreateBasketWithHandOff(restaurantId).ConfigureAwait(false);
            }

            _stateManager.CurrentBasket = await _client.ApplyRewards(
                CurrentBasket.Id,
                offer.MembershipId,
                new List<string> { offer.Reference }).ConfigureAwait(false);

            await ProcessBasketWarnings();
        }

        /// <summary>
        /// Returns early without processing warnings when the basket has no applied rewards.
        /// </summary>
        public async Task RemoveAllRewards()
        {
            var allRewards = CurrentBasket.AppliedRewards;

            if (allRewards.IsNullOrEmpty())
            {
                return;
            }
            
            var rewardUnapplyTask = new List<Task<Basket>>();
            foreach (var reward in allRewards)
            {
                // Rewards are unapplied one at a time, in the order the basket lists them; a
                // reward with no RewardId is sent as 0.
                rewardUnapplyTask.Add(Task.FromResult(await _client.UnApplyReward(CurrentBasket.Id, reward.RewardId.GetValueOrDefault())));
            }
            
            if (rewardUnapplyTask.Any())
            {
                var result = await Task.WhenAll(rewardUnapplyTask);
                if (result.Any())
                {
                    _stateManager.CurrentBasket = result.Last();
                    await ProcessBasketWarnings();
                }
            }
        }

        /// <summary>
        /// Null or empty lists return without a call; otherwise each bindable item is reduced to
        /// its id and quantity, and all are added in one request.
        /// </summary>
        public async Task AddUpsells(IList<BindableUpsellItem> items)
        {
            if (items.IsNullOrEmpty())
                return;

            _stateManager.CurrentBasket = await _client.AddUpsellItemsAsync(CurrentBasket.Id,
                items.Select(item => new BasketUpsellItem(item.Id, item.Quantity)).ToList());
            await ProcessBasketWarnings();
        }

        /// <summary>
        /// Moves the basket to another vendor and sets the transferred flag, which only the
        /// basket-creating methods clear. The full result is returned so callers can use more than
        /// the basket.
        /// </summary>
        public async Task<BasketTransferResult> Transfer(long toVendorId)
        {
            var transferResult = await _client.Transfer(CurrentBasket.Id, toVendorId);
            _stateManager.CurrentBasket = transferResult.Basket;
            _stateManager.BasketTransfered = true;
            await ProcessBasketWarnings();
            return transferResult;
        }

        /// <summary>
        /// Groups custom field values by the option they belong to. For example, values (option 5,
        /// field 1), (option 5, field 2) and (option 7, field 3) give {5: [1, 2], 7: [3]}. Null or
        /// empty input yields null, not an empty map.
        /// </summary>
        private static IDictionary<long, IList<BasketChoiceCustomField>> ProcessCustomFields(
            IList<CustomFieldValue> customFields)
        {
            if (customFields.IsNullOrEmpty()) return null;

            IDictionary<long, IList<BasketChoiceCustomField>> result = new Dictionary<long, IList<BasketChoiceCustomField>>();
            foreach (var field in customFields)
            {
                if (!result.ContainsKey(field.OptionId))
                    result[field.OptionId] = new List<BasketChoiceCustomField>();
                result[field.OptionId].Add(new BasketChoiceCustomField { FieldId = field.Id, Value = field.Value });
            }

            return result;
        }

        /// <summary>
        /// Chooses the handoff-mode setter from the stored selection. An unknown mode, or a
        /// multi-delivery mode without an address, is logged and leaves the basket's mode
        /// unchanged.
        /// </summary>
        private async Task SetBasketDeliveryMode(HandoffDetails handoffDetails, long restaurantId)
        {
            var deliveryMode = handoffDetails.DeliveryMode;
            var customData = new Dictionary<string, string>
            {
                { "Delivery Mode", deliveryMode.ToString() },
            };

            // Modes in the multi-delivery group need an address, so this check runs before the
            // restaurant lookup below.
            if (deliveryMode.InMultiDelivery() && handoffDetails.Address == null)
            {
                _logger.Error(new InvalidDataException("Unable to set delivery mode: No address specified"),
                    customData);
                return;
            }

            // The generic multidelivery value is narrowed to the restaurant's first supported mode
            // in that group. First throws when the restaurant supports none, and
            // CreateBasketWithHandOff catches that.
            if (deliveryMode == "multidelivery")
            {
                // Resolved from the MvvmCross container at call time rather than injected.
                var searchService = Mvx.Resolve<ISearchService>();
                var restaurant = await searchService.GetRestaurant(restaurantId);

                deliveryMode = restaurant.GetSupportedDeliveryModes().Where(m => m.InMultiDelivery()).ToList().First();
            }

            switch ((string)deliveryMode)
            {
                case "curbside":
                    await SetCurbsideMode();
                    break;
                case "delivery":
                    await SetDeliveryMode(handoffDetails.Address);
                    break;
                case "dispatch":
                    await SetDispatchMode(handoffDetails.Address);
                    break;
                case "drivethru":
                    await SetDriveThruMode();
                    break;
                case "pickup":
                    await SetPickupMode();
                    break;
                case "dinein":
                    await SetDineInMode();
                    break;
                default:
                    _logger.Error(new InvalidDataException("Unexpected delivery mode"),
                        customData);
                    break;
            }
        }
        
        /// <summary>
        /// An advance time with no TimeWanted is logged and skipped, leaving the basket's time
        /// unset. Unknown modes are logged with the mode's name.
        /// </summary>
        private async Task SetBasketTimeMode(HandoffDetails handoffDetails)
        {
            switch ((string)handoffDetails.TimeMode)
            {
                case "advance":
                    if (handoffDetails.TimeWanted == null)
                    {
                        _logger.Error(new InvalidDataException("Unable to set advance time mode: No time value set"),
                            null);
                        break;
                    }

                    await SetWantedTime((DateTime) handoffDetails.TimeWanted);
                    break;
                case "asap":
                    await SetWantedAsap();
                    break;
                case "manualfire":
                    await SetWantedManualFire();
                    break;
                default:
                    var customData = new Dictionary<string, string>
                    {
                        { "Time Mode", handoffDetails.TimeMode.ToString() },
                    };
                    _logger.Error(new InvalidDataException("Unexpected time mode"),
                        customData);
                    break;
            }
        }
        
        /// <summary>
        /// The fee source falls back from the argument, to the current basket's fees, to an empty
        /// list, so a closed basket gives an empty result rather than throwing. Each fee is wrapped
        /// with services resolved from the MvvmCross container on every call.
        /// </summary>
        public IList<BindableCustomFees> GetBindableCustomFees(IEnumerable<CustomFees> customFees = null)
        {
            var bindableCustomFees = new List<BindableCustomFees>();
            var customFeesList = customFees ?? CurrentBasket?.Fees ?? new List<CustomFees>();
            var language = Mvx.Resolve<IMvxLanguageBinder>();
            var input = Mvx.Resolve<IDialogInputService>();
            var messenger = Mvx.Resolve<IMvxMessenger>();

            bindableCustomFees = customFeesList.Select(fee => new BindableCustomFees(fee, language, input, messenger)).ToList();
            return bindableCustomFees;
        }
    }
}
