/*
 * Drives the checkout screen where the user confirms and places a basket order. Initialize loads
 * the vendor's restaurant, derives time and handoff display state, reads stored guest details for
 * logged-out users, and applies a suggested tip to the basket and the first tippable payment
 * option. PlaceOrderCommand turns each payment option with a positive total into a submission
 * builder call, submits it, records the result, closes the basket and clears navigation to the
 * order-placed screen. IsPlacingOrder and IsUpdatingBasket serve as busy flags that show the
 * loading indicator and block the order and tip commands while either is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using static AppCore.Data.Entities.KeyValuePair;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Adapters.Checkout;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Vendor;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MibeRex;
using MibeRex.Entities;
using MibeRex.Exceptions;
using MibeRex.Responses;

namespace AppCore.ViewModels.Checkout
{
    /// <summary>
    /// The attribute states that a basket must exist for this view model, and most properties read
    /// CurrentBasket.
    /// </summary>
    [BasketRequired]
    public class PlaceOrderViewModel : ViewModelBase
    {
        private readonly IKeyValueStore _keyValueStore;
        private readonly IMvxJsonConverter _jsonConverter;
        private readonly ISearchService _searchService;
        private readonly IStateManager _stateManager;

        #region UI Methods
        private readonly IDialogInputService _inputService;
        #endregion

        /// <summary>
        /// Loaded in Initialize only when no user is logged in. PlaceOrder reads it for the guest
        /// submission and writes it back to the store after a successful order.
        /// </summary>
        private GuestUserDetails _guestUserDetails;

        public PlaceOrderViewModel(IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            IKeyValueStore keyValueStore,
            IMvxJsonConverter jsonConverter,
            ISearchService searchService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IStateManager stateManager,
            IDialogInputService inputService
        ) : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _keyValueStore = keyValueStore;
            _jsonConverter = jsonConverter;
            _searchService = searchService;
            _inputService = inputService;
            _stateManager = stateManager;
        }

        private Restaurant _restaurant;

        public Restaurant Restaurant
        {
            get => _restaurant;
            private set
            {
                _restaurant = value;
                RaisePropertyChanged(() => Restaurant);
            }
        }

        private string _timeWantedDescription;

        public string TimeWantedDescription
        {
            get => _timeWantedDescription;
            private set
            {
                _timeWantedDescription = value;
                RaisePropertyChanged(() => TimeWantedDescription);
            }
        }

        /// <summary>
        /// Drives whether the screen defers the handoff mode choice; see Initialize for the four
        /// conditions that set it.
        /// </summary>
        private bool _deliveryModeSelectionDeferred;

        public bool DeliveryModeSelectionDeferred
        {
            get => _deliveryModeSelectionDeferred;
            private set
            {
                _deliveryModeSelectionDeferred = value;
                RaisePropertyChanged(() => DeliveryModeSelectionDeferred);
            }
        }
        
        private IList<BindableCustomFees> _customFees;
        public IList<BindableCustomFees> CustomFees
        {
            get => _customFees;
            private set => SetProperty(ref _customFees, value);
        }

        public bool HasCustomFees => CustomFees.Any();

        public bool TipEnabled =>
            CurrentBasket.AllowsTip && _stateManager.CurrentPaymentOptions.GetTippableOptions().Any();

        public bool HasTip => TipEnabled && CurrentBasket.Tip > 0;

        /// <summary>
        /// Only options that carry a positive amount are shown or submitted; a new list is built on
        /// each read, so raising PropertyChanged makes the view rebuild it.
        /// </summary>
        public IEnumerable<IPaymentOption> PaymentOptions =>
            _stateManager.CurrentPaymentOptions.Where(p => p.Total > 0).ToList();

        public bool CanRemoveCoupon => false;
        public bool DisplayCouponTitle => CurrentBasket.Coupon != null;
        public bool HasCouponDiscount => CurrentBasket.CouponDiscount > 0;
        public bool HasDiscount => CurrentBasket.Discount > 0;

        public decimal Tip => CurrentBasket.Tip;

        private bool _isPlacingOrder;

        /// <summary>
        /// The loading indicator is toggled with the localized placing-order text before the flag
        /// changes, so it shows when set true and hides when set false.
        /// </summary>
        public bool IsPlacingOrder
        {
            get => _isPlacingOrder;
            set
            {
                ToggleLoadingIndicator(Language.GetText("PlaceOrder_PlacingYourOrder_Loading"), value);
                SetProperty(ref _isPlacingOrder, value);
            }
        }

        private bool _isUpdatingBasket;

        public bool IsUpdatingBasket
        {
            get => _isUpdatingBasket;
            set
            {
                ToggleLoadingIndicator(Language.GetText("PlaceOrder_UpdatingBasket_Loading"), value);
                SetProperty(ref _isUpdatingBasket, value);
            }
        }
        
        public bool SupportsDispatchDeliveryChargeDescription => CurrentBasket.DeliveryMode == DeliveryMode.Dispatch;

        /// <summary>
        /// True only for Dispatch or Delivery baskets with a positive handoff charge; any other
        /// mode hides the charge even when it is above zero.
        /// </summary>
        public bool SupportsCustomerHandoffCharge =>
            CurrentBasket.DeliveryMode.In<DeliveryMode>(DeliveryMode.Dispatch, DeliveryMode.Delivery) &&
            CurrentBasket.CustomerHandoffCharge > 0;

        public string HandoffDescription => _restaurant?.GetHandoffLabel(CurrentBasket.DeliveryMode);

        public bool SupportsCheckinTutorial => CurrentBasket.TimeMode == TimeMode.ManualFire;

        /// <summary>
        /// A suggestion counts only when tipping is enabled and both the amount and the percentage
        /// are above zero.
        /// </summary>
        public bool SuggestedTipExists =>
            TipEnabled && CurrentBasket.SuggestedTipAmount > 0 && CurrentBasket.SuggestedTipPercentage > 0;
        /// <summary>
        /// Shown while the basket tip still equals the suggested amount: with a suggested tip of
        /// 2.50 at 15 percent, it is true at a tip of 2.50 and false once the tip changes to 3.00
        /// or 0.
        /// </summary>
        public bool ShowSuggestedTip => CurrentBasket.Tip == CurrentBasket.SuggestedTipAmount && SuggestedTipExists;

        public override async Task Initialize()
        {
            await SafeOperation(Task.Run(async () =>
            {
                // Payment options may be empty only for a zero-total basket. A null basket also
                // throws, since a null Total is not equal to 0.
                if (_stateManager.CurrentPaymentOptions.IsNullOrEmpty() && _stateManager.CurrentBasket?.Total != 0)
                    throw new Exception("Attempted to load PlaceOrderViewModel but no Payment Options were found.");
                Restaurant = await _searchService.GetRestaurant(CurrentBasket.VendorId);
                TimeWantedDescription = CurrentBasket.GetFriendlyTimeDescription(Language, Restaurant);
                // True only when the restaurant supports exactly one time mode, that mode is
                // ManualFire, the basket uses ManualFire, and the restaurant allows the handoff
                // choice at that point.
                DeliveryModeSelectionDeferred =
                    Restaurant.SupportedTimeModes.Count == 1 &&
                    Restaurant.SupportedTimeModes.Contains(TimeMode.ManualFire) &&
                    CurrentBasket.TimeMode == TimeMode.ManualFire &&
                    Restaurant.AllowHandoffChoiceAtManualFire;
                if (!StateManager.IsUserLoggedIn)
                {
                    _guestUserDetails = _keyValueStore.Get<GuestUserDetails>(StoreKey.GuestUserDetails);
                }

                // The suggested tip is written to the basket and copied onto the first tippable
                // payment option so that the option's tip matches the basket. The notifications
                // let the view show the new tip, since these properties are computed.
                if (SuggestedTipExists)
                {
                    await BasketService.SetTip(CurrentBasket.SuggestedTipAmount);
                    var firstTippingMethod = PaymentOptions.GetTippableOptions().FirstOrDefault();
                    if(firstTippingMethod != null) firstTippingMethod.Tip = CurrentBasket.SuggestedTipAmount;
                    RaisePropertyChanged(() => ShowSuggestedTip);
                    RaisePropertyChanged(() => PaymentOptions);
                    RaisePropertyChanged(() => Tip);
                    RaisePropertyChanged(() => HasTip);
                }

                CustomFees = BasketService.GetBindableCustomFees();
            }), null, false, InitResultError, InitResultSuccess);

            await base.Initialize();
        }
        #region Commands

        private ICommand _placeOrderCommand;
        /// <summary>
        /// The command is created once and cached. Its can-execute check blocks a second submission
        /// while an order is being placed or the basket is being updated, and ErrorHandler is
        /// passed so that card failures can be handled.
        /// </summary>
        public ICommand PlaceOrderCommand => _placeOrderCommand
            ?? (_placeOrderCommand = new MvxAsyncCommand(async () =>
            {
                CurrentCommand = PlaceOrderCommand;
                await SafeOperation(PlaceOrder(), () => IsPlacingOrder, false, ErrorHandler);
            }, () => !IsPlacingOrder && !IsUpdatingBasket));


        private ICommand _displayManualFireInfoCommand;
        public ICommand DisplayManualFireInfoCommand => _displayManualFireInfoCommand ?? (_displayManualFireInfoCommand = new MvxAsyncCommand(() =>
         {
             CurrentCommand = DisplayManualFireInfoCommand;
             return DisplayInfoAsync(Language.GetText("ManualFire_About", CurrentBasket.DeliveryMode.GetFriendlyDescription(Restaurant)), Language.GetText("ManualFire_Tutorial"), () => SupportsCheckinTutorial);
         }));

        private ICommand _displayDispatchInfoCommand;
        public ICommand DisplayDispatchInfoCommand=> _displayDispatchInfoCommand ?? (_displayDispatchInfoCommand = new MvxAsyncCommand(() =>
        {
            CurrentCommand = DisplayDispatchInfoCommand;
            return DisplayInfoAsync(Language.GetText("PlaceOrder_AboutDispatch", ((DeliveryMode)DeliveryMode.Dispatch).GetFriendlyDescription(Restaurant)), Language.GetText("Dispatch_DeliveryChargeDescription"), () => SupportsDispatchDeliveryChargeDescription);
        }));

        /// <summary>
        /// canShowInfo is checked before any dialog is shown; when it returns false the
        /// command-finished message is still published, so listeners waiting on CurrentCommand see
        /// it end either way.
        /// </summary>
        private async Task DisplayInfoAsync(string title, string message, Func<bool> canShowInfo)
        {
            if (!canShowInfo())
            {
                PublishCommandFinishedMessage();
                return;
            }
            DialogParameters dialogParameters = new DialogParameters
            {
                Title = title,
                Message = message,
                PositiveButton = Language.GetText("Button_Ok")
            };

            await _inputService.GetChoiceAsync(dialogParameters);
            PublishCommandFinishedMessage();
        }


        #endregion

        #region API calls

        /// <summary>
        /// Builds the order submission, submits it, then records the result and navigates. Guest
        /// orders depend on _guestUserDetails having been loaded in Initialize.
        /// </summary>
        private async Task PlaceOrder()
        {
            var builder = BasketService.BuildOrderSubmission();

            if (StateManager.IsUserLoggedIn) builder.ForUser(CurrentUser.AuthToken);
            else builder.ForGuest(
                _guestUserDetails.FirstName, 
                _guestUserDetails.LastName, 
                _guestUserDetails.EmailAddress,
                null, 
                null
            );
            
            if (Restaurant.RequiresPhoneNumber) builder.WithContactNumber(CurrentBasket.ContactNumber);
            
            // Each option adds one payment to the builder. A type not matched by the switch, or an
            // external option used by a guest, throws before SubmitAsync, so no partial submission
            // is sent.
            foreach (var paymentOption in PaymentOptions.Where(pm => pm.Total > 0))
            {
                bool success = true;
                switch (paymentOption)
                {
                    case PayInStoreOption inStore:
                        builder.PayInStore(inStore.Amount, inStore.Tip);
                        break;
                    case PayWithBillingAccountOption billingAccount:
                        builder.PayWithBillingAccount(billingAccount.Account.AccountId, billingAccount.Amount, billingAccount.Tip);
                        break;
                    case PayWithNewGiftCardAccountOption giftCard:
                        builder.PayWithGiftCard(
                            giftCard.Account.CardNumber,
                            giftCard.Account.BillingSchemeId,
                            giftCard.Amount,
                            giftCard.Tip,
                            giftCard.Account.SaveOnFile,
                            giftCard.Account.Pin
                        );
                        break;
                    case PayWithNewCreditCardAccountOption creditCard:
                        builder.PayWithCreditCard(
                            creditCard.Account.CardNumber,
                            creditCard.Account.ExpiryYear,
                            creditCard.Account.ExpiryMonth,
                            creditCard.Account.CVV,
                            creditCard.Account.ZipCode,
                            creditCard.Account.SaveOnFile,
                            creditCard.Amount,
                            creditCard.Tip,
                            creditCard.Account.BillingCountry
                        );
                        break;
                    case PayWithExternalOption external:
                        if (StateManager.IsUserLoggedIn)
                        {
                            builder.PayWithLevelUp(CurrentUser?.ExternalAuthenticationProviderToken, paymentOption.Amount,
                                paymentOption.Tip);
                        }
                        else success = false;
                        break;
                    default: success = false;
                        break;
                }
                

                if (!success) throw new NotImplementedException($"Unable to build submission for type {paymentOption.GetType()}");
            }

            // Everything after this line runs only once the order has been accepted.
            var orderStatus = await builder.SubmitAsync();
            orderStatus.ProcessRestaurantName(Configuration, o => o.VendorName);

            // Swallows any exception from the wrapped step, so a failure while logging analytics
            // or storing data cannot stop the user from reaching the order-placed screen after a
            // successful submission.
            void failsafe(Action operation)
            {
                try
                {
                    operation();
                }
                catch {}
            }

            failsafe(() => AnalyticsEngine.LogTransaction(orderStatus, CurrentBasket, Restaurant));
            failsafe(() => _keyValueStore.UpdateMostRecentOrder(orderStatus, Messenger));
            // Guest details are stored again after the order so that Initialize can load them the
            // next time a guest checks out.
            if (!_stateManager.IsUserLoggedIn)
                failsafe(() => _keyValueStore.Store(StoreKey.GuestUserDetails, _guestUserDetails));
            
            // The navigation values, including the curbside make, model, plate and color fields
            // looked up by localized keys, are read from the basket before CloseBasket runs. The
            // wanted time falls back to the current time when the basket or its TimeWanted is
            // null.
            var customFields = StateManager.CurrentBasket?.CustomFields;

            var orderPlacedNavParameters = new OrderPlacedViewModel.NavigationParameters(
                orderStatus.Id,
                StateManager.CurrentBasket?.ContactNumber,
                customFields?.GetBasketCustomFieldValue(Language.GetText("Curbside_CustomField_Make")),
                customFields?.GetBasketCustomFieldValue(Language.GetText("Curbside_CustomField_Model")),
                customFields?.GetBasketCustomFieldValue(Language.GetText("Curbside_CustomField_LicensePlate")),
                customFields?.GetBasketCustomFieldValue(Language.GetText("Curbside_CustomField_Color")),
                StateManager.CurrentBasket?.TimeWanted ?? DateTime.Now
            );
            BasketService.CloseBasket();
            // The navigation stack is cleared, so back navigation does not return to this checkout
            // screen for the order just placed.
            await this.ClearStackAndShowViewModel<OrderPlacedViewModel, OrderPlacedViewModel.NavigationParameters>(
                orderPlacedNavParameters
            );
        }

        #endregion

        #region Error Handling

        /// <summary>
        /// Returns true only for API exceptions whose code is one of the credit-card failures
        /// listed. It reports the error with an action that opens the payment options screen, where
        /// the card can be corrected. Every other exception returns false.
        /// </summary>
        private bool ErrorHandler(Exception exception)
        {
            if (!(exception is MellaniaApiException apiException)) return false;

            switch (apiException.Error.Code)
            {
                // Invalid CVV or Zip
                case ErrorCode.CreditCardTransactionFailed:
                case ErrorCode.CreditCardValidationFailed:
                case ErrorCode.CreditCardMissingFields:
                case ErrorCode.CreditCardInvalidCvv:
                case ErrorCode.CreditCardInvalidZip:
                    ReportError(new ExceptionMessagePayload(exception, null, () => ShowViewModelBackOrInPlace<PaymentOptionsViewModel, PaymentOptionsViewModel.NavigationParameters>()));
                    return true;
            }

            return false;
        }

        #endregion

        public ICommand ShowInfoCommand => new MvxAsyncCommand(VendorNameTapped);

        private async Task VendorNameTapped()
        {
            await this.ShowPopupViewModel<VendorInfoViewModel, VendorInfoViewModel.NavigationParameters>(new VendorInfoViewModel.NavigationParameters(Restaurant.Id));
        }

        private ICommand _setTipCommand;
        /// <summary>
        /// Acts as a toggle. With a tip above zero, a tap clears the tip on the basket and on every
        /// shown payment option while IsUpdatingBasket is set. With no tip, it opens the tip screen
        /// and refreshes the tip properties once a result comes back.
        /// </summary>
        public ICommand SetTipCommand => _setTipCommand ?? (_setTipCommand = new MvxAsyncCommand(() =>
        {
            CurrentCommand = SetTipCommand;

            if (CurrentBasket.Tip > 0)
            {
                // The completion callback zeroes the tip on each option so the options agree with
                // the basket's zero tip, then refreshes the computed tip properties and returns a
                // result with no message.
                return SafeOperation(() => BasketService.SetTip(0), () => IsUpdatingBasket,
                    false, null, () =>
                    {
                        foreach (var paymentOption in PaymentOptions)
                        {
                            paymentOption.Tip = 0;
                        }
                        RaisePropertyChanged(() => PaymentOptions);
                        RaisePropertyChanged(() => Tip);
                        RaisePropertyChanged(() => ShowSuggestedTip);
                        RaisePropertyChanged(() => HasTip);
                        return OperationResult.NoMessage();
                    });
            }

            // The callback ignores the returned payment option and only raises notifications; the
            // tip screen is assumed to have already updated the basket and options. It publishes
            // the command-finished message itself.
            return this.ShowSubViewModel<CheckoutTipViewModel, IPaymentOption, CheckoutTipViewModel.NavigationParameters>(
                new CheckoutTipViewModel.NavigationParameters(), payment =>
                {
                    RaisePropertyChanged(() => PaymentOptions);
                    RaisePropertyChanged(() => Tip);
                    RaisePropertyChanged(() => ShowSuggestedTip);
                    RaisePropertyChanged(() => HasTip);
                    PublishCommandFinishedMessage();
                });
        }, () => !IsPlacingOrder && !IsUpdatingBasket));
    }
}
