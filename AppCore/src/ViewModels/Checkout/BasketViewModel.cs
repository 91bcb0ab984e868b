/*
 * Drives the basket screen. Initialize loads the basket's restaurant, its delivery modes, the
 * first loyalty scheme for a signed-in user at a loyalty restaurant, and the custom fees. After
 * that, the bound properties read their state from CurrentBasket, Restaurant and Configuration.
 * Each command opens a dialog through the input service or a sub-view-model, then changes the
 * basket through BasketService, mostly inside SafeOperation, and sets CurrentCommand before the
 * work starts. A successful initialization subscribes to BasketChangedMessage so the
 * basket-derived properties are re-raised after every change, and OnDispose releases that
 * subscription. Checkout runs ValidateForm, then server validation, an optional upsell, and then
 * either custom fields or BeginCheckout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Messaging.Messages;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.User;
using AppCore.ViewModels.Vendor;
using Humanizer;
using JetBrains.Annotations;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;
using Xamarin.Essentials;

namespace AppCore.ViewModels.Checkout
{
    /// <summary>
    /// The view model implements IMvxViewModel with a parameter type that carries no data, so every
    /// navigation to the basket, including the transfer flow's navigation with null, opens the same
    /// screen state.
    /// </summary>
    [BasketRequired]
    public class BasketViewModel : ViewModelBase, IMvxViewModel<BasketViewModel.NavigationParameters>
    {
        public class NavigationParameters
        {
            public NavigationParameters() { }
        }

        /// <summary>
        /// Read by CheckoutCommand's can-execute check and passed to the checkout SafeOperation as
        /// its selector, so it blocks a second checkout tap while one is running.
        /// </summary>
        public bool IsCheckingOut { get; set; } = false;

        /// <summary>
        /// The granularity given to ToNearestMinuteInterval for the earliest advance time. It also
        /// matters at the end of a day, where LocalAdvanceOrderTimeMaximum caps at 23:45.
        /// </summary>
        public const int WantedTimeIntervalMinutes = 15;
        private readonly ISearchService _searchService;
        private readonly IMvxJsonConverter _jsonConverter;
        private readonly IDialogInputService _inputService;

        /// <summary>
        /// Set once in Initialize. DisplayCouponTitle, ViewMenuCommand, the time and order-type
        /// pickers and others read Restaurant without a null check, so they need Initialize to have
        /// succeeded first.
        /// </summary>
        private Restaurant _restaurant;
        private IList<BindableCustomFees> _customFees;
        private LoyaltyScheme _loyaltyScheme;
        /// <summary>
        /// True only for manual-fire baskets whose restaurant allows the handoff choice at fire
        /// time. Initialize computes it.
        /// </summary>
        private bool _deferDeliveryModeSelection;
        /// <summary>
        /// Non-null only after InitResultSuccess has subscribed. OnDispose uses it to unsubscribe
        /// and then clears it, so disposing twice does not unsubscribe twice.
        /// </summary>
        private MvxSubscriptionToken _basketToken = null;

        public BasketViewModel(IMvxMessenger messenger, IBasketService basketService,
            IAppConfiguration configuration, IUserService userService, ISearchService searchService, ILogger logger,
            IAnalyticsDispatcher analyticsEngine, IMvxJsonConverter jsonConverter, IDialogInputService inputService)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _searchService = searchService;
            _jsonConverter = jsonConverter;
            _inputService = inputService;
        }

        /// <summary>
        /// Nothing to store, because NavigationParameters has no members. All state comes from
        /// StateManager and the services in Initialize.
        /// </summary>
        public void Prepare(NavigationParameters parameter)
        {
        }

        [UsedImplicitly]
        public Restaurant Restaurant
        {
            get => _restaurant;
            // The setter also publishes the restaurant to StateManager.CurrentRestaurant, so any
            // other code reading StateManager sees the restaurant this basket belongs to.
            private set
            {
                _restaurant = value;
                StateManager.CurrentRestaurant = _restaurant;
                RaisePropertyChanged(() => Restaurant);
            }
        }

        [UsedImplicitly]
        public IList<BindableCustomFees> CustomFees
        {
            get => _customFees;
            private set
            {
                _customFees = value;
                RaisePropertyChanged(() => CustomFees);
            }
        }

        /// <summary>
        /// When the basket has no delivery address, this shows a localized prompt instead of an
        /// empty street line. BasketChangedMessage re-raises it.
        /// </summary>
        [UsedImplicitly]
        public string DeliveryAddress => CurrentBasket.DeliveryAddress == null ? Language.GetText("Basket_SelectAddress") : CurrentBasket.DeliveryAddress.StreetAddress;

        [UsedImplicitly]
        public LoyaltyScheme LoyaltyScheme
        {
            get => _loyaltyScheme;
            private set
            {
                _loyaltyScheme = value;
                RaisePropertyChanged(() => LoyaltyScheme);
                // LoyaltyLabel is computed from the scheme's membership and balance, so it must be
                // refreshed whenever the scheme is replaced.
                RaisePropertyChanged(() => LoyaltyLabel);
            }
        }

        [UsedImplicitly]
        public IList<DeliveryMode> SupportedDeliveryModes { get; private set; }

        public bool HasCouponDiscount => CurrentBasket.Coupon != null;

        /// <summary>
        /// True for any non-zero discount, including a negative one.
        /// </summary>
        public bool HasDiscount => CurrentBasket.Discount != 0;

        public string CouponDescription => HasCouponDiscount ? CurrentBasket.Coupon.Description : Language.GetText("Basket_Redeem");

        public string RemoveText => HasCouponDiscount ? Language.GetText("Basket_RemoveCoupon") : string.Empty;

        public bool HasProducts => CurrentBasket.Products.Any();

        public bool HasCustomFees => CustomFees.Any();

        /// <summary>
        /// Dispatch and delivery are the two modes that need an address. ListAddressesCommand and
        /// OrderTypeCommand send exactly these two modes to the address screens.
        /// </summary>
        public bool CurrentDeliveryModeRequiresAddress => CurrentBasket.DeliveryMode.In((DeliveryMode)"dispatch", (DeliveryMode)"delivery");

        public bool DeferDeliveryModeSelection
        {
            get => _deferDeliveryModeSelection;
            private set
            {
                _deferDeliveryModeSelection = value;
                RaisePropertyChanged(() => DeferDeliveryModeSelection);
            }
        }

        public decimal TiplessTotal => CurrentBasket.TiplessTotal();
        /// <summary>
        /// Manual-fire baskets get the tutorial entry that ManualFireTutorialCommand opens.
        /// </summary>
        public bool SupportsCheckinTutorial => CurrentBasket.TimeMode == "manualfire";
        public bool SupportsDispatchDeliveryChargeDescription => CurrentBasket.DeliveryMode == "dispatch";
        /// <summary>
        /// The handoff charge row shows only for the address-based modes and only when the charge
        /// is above zero, so a free dispatch hides it.
        /// </summary>
        public bool SupportsCustomerHandoffCharge => CurrentBasket.DeliveryMode.In((DeliveryMode)"dispatch", (DeliveryMode)"delivery") && CurrentBasket.CustomerHandoffCharge > 0;

        /// <summary>
        /// The null-conditional makes this null until Initialize has loaded the restaurant, instead
        /// of throwing.
        /// </summary>
        public string HandoffDescription => _restaurant?.GetHandoffLabel(CurrentBasket.DeliveryMode);

        public bool CanRemoveCoupon => CurrentBasket.Coupon != null;

        public bool DisplayCouponTitle => Restaurant.SupportsCoupons;

        /// <summary>
        /// Reads LoyaltyScheme.Membership without null checks. LoyaltyLabel calls it only after
        /// confirming the membership exists. A balance whose label equals the localized "balance
        /// not supported" text is treated as absent.
        /// </summary>
        public bool DisplayRewardsBalance => LoyaltyScheme.Membership.Balance != null && LoyaltyScheme.Membership.Balance.Label != Language.GetText("LoyaltyScheme_BalanceNotSupported_Label") && Configuration.DisplayRewardPoints;

        /// <summary>
        /// There are two separate rules. Without an offers inbox, rewards show when the restaurant
        /// supports loyalty, a scheme was loaded and the user is logged in. With an offers inbox,
        /// rewards show only while some reward is applied to the basket.
        /// </summary>
        public bool DisplayRewards => (Restaurant.SupportsLoyalty && LoyaltyScheme != null && StateManager.IsUserLoggedIn && !Configuration.SupportsOffersInbox) || (Configuration.SupportsOffersInbox && HasAppliedRewards);

        public bool HasAppliedRewards => !CurrentBasket.AppliedRewards.IsNullOrEmpty();

        /// <summary>
        /// Joins applied reward labels with a comma. For example, rewards labelled A and B give "A,
        /// B".
        /// </summary>
        public string RewardsAppliedDescription => string.Join(", ", CurrentBasket.AppliedRewards.Select(reward => reward.Label));

        /// <summary>
        /// If SupportedTimeModes is null, the lifted comparison null == 1 is false, so this returns
        /// false without touching Single(). It is true only for exactly one mode that equals
        /// "advance".
        /// </summary>
        public bool RestaurantOnlySupportsAdvanceTimeMode => Restaurant?.SupportedTimeModes?.Count == 1 && Restaurant.SupportedTimeModes.Single() == "advance";

        /// <summary>
        /// Editable when there is more than one time mode to choose from, or when the only mode is
        /// advance, which still needs a date picker. A restaurant supporting only "asap" or only
        /// "manualfire" gives false.
        /// </summary>
        public bool TimeWantedIsEditable => Restaurant?.SupportedTimeModes?.Count > 1 || RestaurantOnlySupportsAdvanceTimeMode;

        /// <summary>
        /// With a single delivery mode there is nothing to choose, so the picker is disabled.
        /// </summary>
        public bool OrderTypeIsEditable => SupportedDeliveryModes.Count() > 1;

        /// <summary>
        /// A blank translation hides the checkout message entirely, so the message is switched on
        /// and off through the language resources alone.
        /// </summary>
        public bool HasCheckoutMessage => !string.IsNullOrWhiteSpace(Language.GetText("Basket_CheckoutMessage"));

        public string LoyaltyLabel
        {
            get
            {
                // These checks match LoyaltyCommand's first branch, so the label offers linking
                // exactly when the command will start linking.
                var loyaltyMembership = LoyaltyScheme?.Membership;
                //no membership to work from yet
                if (loyaltyMembership == null || loyaltyMembership.Id == default)
                    return Language.GetText("Basket_LinkRewards");

                // The balance suffix is built only after the membership is known to exist, because
                // DisplayRewardsBalance dereferences it. For example, a balance label of "120 pts"
                // gives " (120 pts)".
                var balance = DisplayRewardsBalance ? $" ({loyaltyMembership.Balance?.Label})" : string.Empty;

                //remove offer text takes precedence as the user can only have a single loyalty offer at a time
                if (CurrentBasket?.AppliedRewards?.Any() == true)
                {
                    return Configuration.SupportsOffersInbox
                        ? $"{Language.GetText("Basket_RemoveOffer")}{balance}"
                        : $"{Language.GetText("Basket_ModifyRewards")}{balance}";
                }

                // Reached when a membership exists but no rewards are applied. Any balance suffix
                // follows the apply text, as in the two applied-reward variants.
                return $"{Language.GetText("Basket_ApplyRewards")}{balance}";
            }
        }

        public override async Task Initialize()
        {
            // Failures go to InitResultError. InitResultSuccess runs only when the whole block
            // completes, so the basket subscription exists only for a fully loaded screen.
            await SafeOperation(async () =>
            {
                Restaurant = await _searchService.GetRestaurant(CurrentBasket.VendorId);

                // Materialized as a list so OrderTypeCommand can use IndexOf and
                // ElementAtOrDefault against the same stable order shown in the picker.
                SupportedDeliveryModes = Restaurant.GetSupportedDeliveryModes().ToList();

                // Every condition must hold. For example, a restaurant with modes [manualfire,
                // asap] gives false even for a manual-fire basket, because the count is not 1.
                DeferDeliveryModeSelection =
                    Restaurant.SupportedTimeModes.Count == 1 &&
                    Restaurant.SupportedTimeModes.Contains((TimeMode)"manualfire") &&
                    CurrentBasket.TimeMode == "manualfire" &&
                    Restaurant.AllowHandoffChoiceAtManualFire;

                // Loyalty schemes are requested only for a signed-in user at a loyalty restaurant.
                // An empty result leaves LoyaltyScheme null, which LoyaltyLabel treats as "link
                // rewards".
                if (Restaurant.SupportsLoyalty && CurrentUser != null)
                {
                    var schemes = await BasketService.GetLoyaltySchemes();

                    if (schemes.Any())
                        LoyaltyScheme = schemes.First();
                }

                // Loaded last, after the restaurant. BasketChangedMessage later reloads it.
                CustomFees = BasketService.GetBindableCustomFees();

            }, errorHandler: InitResultError, onSuccess: InitResultSuccess);

            // The base initialization runs only while a basket is still present in StateManager.
            // The SafeOperation above may have ended the screen.
            if (StateManager.CurrentBasket != null)
                await base.Initialize();
        }

        public override async Task OnSuccessfulNavigation()
        {
            // The handoff comparison is awaited before the base navigation logic, so any mismatch
            // dialog is shown first.
            await CheckHandoffCacheForChangedState();
            await base.OnSuccessfulNavigation();
        }

        /// <summary>
        /// Compares the handoff the user picked earlier with what the basket actually holds, and
        /// shows at most one informational dialog. A delivery-mode mismatch takes precedence. For
        /// example, if the selection is "delivery", the basket is "pickup" and the time also
        /// differs, only the delivery-mode dialog appears.
        /// </summary>
        private async Task CheckHandoffCacheForChangedState()
        {
            // HandoffInvalidBasketCheck remembers the last basket id checked, so returning to this
            // screen for the same basket does not show the dialog again.
            if (!string.IsNullOrEmpty(StateManager.HandoffInvalidBasketCheck) &&
                StateManager.HandoffInvalidBasketCheck == StateManager.CurrentBasket.Id)
                return;

            // The id is recorded before any comparison. A basket is therefore checked only once,
            // even when nothing is selected or everything matches.
            StateManager.HandoffInvalidBasketCheck = CurrentBasket.Id;

            // With no stored selection, or an empty delivery mode, there is nothing to compare,
            // and the time checks below are skipped as well.
            if (StateManager.CurrentHandoffSelection == null ||
                StateManager.CurrentHandoffSelection.DeliveryMode == DeliveryMode.Empty)
                return;

            if (!string.IsNullOrEmpty((string)StateManager.CurrentHandoffSelection.DeliveryMode) &&
                StateManager.CurrentHandoffSelection.DeliveryMode != CurrentBasket.DeliveryMode)
            {
                var inputParameters = new InputDialogParameters
                {
                    Title = Language.GetText("Basket_HandoffValidation_DeliveryModeTitle"),
                    Message = Language.GetText("Basket_HandoffValidation_DeliveryModeMessage"),
                    PositiveButton = Language.GetText("Basket_DialogOkPrompt")
                };

                // The dialog only informs. Its result is ignored and the basket is left as the
                // server returned it.
                await _inputService.GetChoiceAsync(inputParameters);
            }
            else if ((!string.IsNullOrEmpty((string)StateManager.CurrentHandoffSelection.TimeMode) &&
                      StateManager.CurrentHandoffSelection.TimeMode != CurrentBasket.TimeMode) ||
                     (StateManager.CurrentHandoffSelection.TimeWanted != null &&
                      StateManager.CurrentHandoffSelection.TimeWanted !=
                      CurrentBasket.TimeWanted))
            {
                var inputParameters = new InputDialogParameters
                {
                    Title = Language.GetText("Basket_HandoffValidation_TimeModeTitle"),
                    Message = Language.GetText("Basket_HandoffValidation_TimeModeMessage"),
                    PositiveButton = Language.GetText("Basket_DialogOkPrompt")
                };

                await _inputService.GetChoiceAsync(inputParameters);
            }
        }

        protected override OperationResult InitResultSuccess()
        {
            // When the restaurant does not support online ordering, the info message ends loading
            // with false and returns before subscribing, so _basketToken stays null.
            if (!Restaurant.SupportsOnlineOrdering)
                return OperationResult.ShowInfo(Language.GetText("Basket_OnlineOrderingUnsupported"),
                    () => FinishedLoading(false));

            // Every property computed from CurrentBasket must appear in this handler to refresh
            // after a basket change. A new derived property that is left out will show stale
            // values. The handler runs on the main thread because it raises bound property
            // changes.
            _basketToken = Messenger.SubscribeOnMainThread<BasketChangedMessage>(_ =>
            {
                RaisePropertyChanged(() => TiplessTotal);
                RaisePropertyChanged(() => SupportsCheckinTutorial);
                RaisePropertyChanged(() => SupportsDispatchDeliveryChargeDescription);
                RaisePropertyChanged(() => HandoffDescription);
                RaisePropertyChanged(() => SupportsCustomerHandoffCharge);
                RaisePropertyChanged(() => HasCouponDiscount);
                RaisePropertyChanged(() => CanRemoveCoupon);
                RaisePropertyChanged(() => DisplayCouponTitle);
                RaisePropertyChanged(() => CouponDescription);
                RaisePropertyChanged(() => RemoveText);
                RaisePropertyChanged(() => LoyaltyLabel);
                RaisePropertyChanged(() => HasAppliedRewards);
                RaisePropertyChanged(() => RewardsAppliedDescription);
                RaisePropertyChanged(() => CurrentDeliveryModeRequiresAddress);
                RaisePropertyChanged(() => DeliveryAddress);

                // The fees are reloaded rather than re-raised, because the CustomFees setter
                // raises its own notification.
                CustomFees = BasketService.GetBindableCustomFees();
            });

            return base.InitResultSuccess();
        }

        /// <summary>
        /// A fresh command is built on every read. Outside edit mode, a tap opens the product
        /// editor, but only for order-ahead baskets. In edit mode, the same tap removes the
        /// product.
        /// </summary>
        public ICommand EditProductCommand => new MvxAsyncCommand<BasketProduct>(async product =>
        {
            if (!IsEditing)
            {
                if (CurrentBasket.Mode == "orderahead")
                {
                    // Flagged before navigating, so code that handles the return from the editor
                    // can tell this navigation apart from others.
                    IsEditingBasketProduct = true;
                    await NavigationService.Navigate<EditBasketProductViewModel, EditBasketProductViewModel.NavigationParameters>(new EditBasketProductViewModel.NavigationParameters(product.Id));
                }
            }
            else
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // RemoveProductCommand is created as MvxAsyncCommand<BasketProduct>, so the
                    // cast yields it, and ExecuteAsync awaits the whole removal instead of firing
                    // and forgetting.
                    await (RemoveProductCommand as MvxAsyncCommand<BasketProduct>).ExecuteAsync(product);
                });
            }
        });

        private ICommand _modifyCouponCommand;

        /// <summary>
        /// The command is cached, so the can-execute rule is evaluated against one instance. It is
        /// blocked while the restaurant lacks coupon support or a basket update is running.
        /// </summary>
        public ICommand ModifyCouponCommand => _modifyCouponCommand ?? (_modifyCouponCommand = new MvxAsyncCommand(
            async () =>
            {
                CurrentCommand = ModifyCouponCommand;

                // The same button toggles: an existing coupon leads to the remove flow, and no
                // coupon leads to the apply flow.
                if (HasCouponDiscount)
                    await RemoveCouponAsync();
                else
                    await ApplyCouponAsync();
            },
            () => Restaurant.SupportsCoupons && !BasketUpdateInProgress));

        public ICommand ViewMenuCommand => new MvxAsyncCommand(async () =>
        {
            // Leaves edit mode before navigating, so the basket is not still in remove-on-tap mode
            // after returning from the menu.
            IsEditing = false;

            // The "__IN_PLACE__" key is handed to the navigation service as a presentation hint
            // with an empty value.
            var presentationBundle = new MvxBundle(new Dictionary<string, string>
            {
                {"__IN_PLACE__", ""}
            });

            var mode = (string)CurrentBasket.Mode;

            // Only "orderahead" and "scanandpay" baskets navigate. Any other mode leaves this
            // command doing nothing.
            switch (mode)
            {
                case "orderahead":
                    await NavigationService.Navigate<VendorMenuViewModel, VendorMenuViewModel.NavigationParameters>(new VendorMenuViewModel.NavigationParameters(Restaurant.Id), presentationBundle);
                    break;

                case "scanandpay":
                    await NavigationService.Navigate<ScanExternalProductViewModel, ScanExternalProductViewModel.NavigationParameters>(new ScanExternalProductViewModel.NavigationParameters(CurrentBasket.VendorId),
                        presentationBundle);
                    break;
            }
        });

        private ICommand _loyaltyCommand;

        /// <summary>
        /// Branches in a fixed order. Without a membership, it links one. With an offers inbox, it
        /// removes the applied offer. With a coupon, it warns first. Otherwise it lists rewards.
        /// For example, a member with an offers inbox and a coupon goes to RemoveAppliedOffer and
        /// never sees the coupon warning.
        /// </summary>
        public ICommand LoyaltyCommand => _loyaltyCommand ?? (_loyaltyCommand = new MvxAsyncCommand(() =>
        {
            CurrentCommand = LoyaltyCommand;

            var loyaltyMembership = LoyaltyScheme?.Membership;

            //no membership to work from yet
            if (loyaltyMembership == null || loyaltyMembership.Id == default)
                return LinkLoyaltyMembership();

            if (Configuration.SupportsOffersInbox)
                return RemoveAppliedOffer();

            if (HasCouponDiscount)
                return ListLoyaltyRewardsWithOfferWarning();

            return ListLoyaltyRewards();
        }));

        /// <summary>
        /// Linking is either through an external web page, when a URL is configured, or through a
        /// typed membership number. The prompt path reads LoyaltyScheme's label and name, so it
        /// needs a loaded scheme.
        /// </summary>
        private async Task LinkLoyaltyMembership()
        {
            if (!string.IsNullOrWhiteSpace(Configuration.ExternalLoyaltySiteUrl))
            {
                var parameters = new LinkLoyaltyWebViewModel.NavigationParameters(
                    Configuration.ExternalLoyaltySiteUrl,
                    Language.GetText("Basket_LinkRewards"),
                    false);

                await ShowSubViewModel<LinkLoyaltyWebViewModel, IList<LoyaltyScheme>, LinkLoyaltyWebViewModel.NavigationParameters>(parameters, schemes =>
                    {
                        // A null or empty result from the web view clears LoyaltyScheme, and the
                        // setter then refreshes LoyaltyLabel.
                        LoyaltyScheme = schemes != null && schemes.Any() ? schemes.First() : null;
                    });
            }
            else
            {
                var inputParameters = new InputDialogParameters
                {
                    Message = Language.GetText("Basket_LoyaltyPrompt", LoyaltyScheme.Label, LoyaltyScheme.Name),
                    Hint = LoyaltyScheme.Label,
                    PositiveButton = Language.GetText("Basket_DialogOkPrompt"),
                    NegativeButton = Language.GetText("Basket_DialogCancelPrompt")
                };

                // Whatever the user types, or null on cancel, goes to CreateLoyaltyMembership,
                // which ignores blank input.
                var membership = await _inputService.GetStringAsync(inputParameters);

                await CreateLoyaltyMembership(membership);
            }
        }

        private async Task RemoveAppliedOffer()
        {
            // Collects the ids of applied rewards that have one. A reward without a RewardId
            // cannot be named in the un-apply list and is skipped.
            var appliedOffer = CurrentBasket.AppliedRewards
                .Where(reward => reward.RewardId.HasValue)
                .Select(reward => reward.RewardId.Value)
                .ToList();

            // The notifications are raised only from the success callback, so a failed
            // ModifyRewards leaves the bound loyalty state unchanged.
            OperationResult SuccessCallback()
            {
                RaisePropertyChanged(() => LoyaltyScheme);
                RaisePropertyChanged(() => LoyaltyLabel);

                return OperationResult.NoMessage();
            }

            await SafeOperation(async () =>
            {
                CurrentCommand = LoyaltyCommand;
                // The apply list is empty and the collected ids are passed as the un-apply list,
                // so this only removes offers.
                await BasketService.ModifyRewards(LoyaltyScheme.Membership.Id, new List<string>(), appliedOffer);
            },
                () => BasketUpdateInProgress,
                onSuccess: SuccessCallback
            );
        }

        /// <summary>
        /// The warning precedes the rewards list because the rewards flow removes any coupon before
        /// applying rewards.
        /// </summary>
        private async Task ListLoyaltyRewardsWithOfferWarning()
        {
            var inputParameters = new DialogParameters
            {
                Title = Language.GetText("Basket_ApplyRewardPrompt"),
                Message = Language.GetText("Basket_OverwriteCoupon"),
                PositiveButton = Language.GetText("Basket_DialogCancelPrompt"),
                NegativeButton = Language.GetText("Basket_DialogOkPrompt")
            };

            // Positive is labelled Cancel and Negative is labelled OK here, so Negative is the
            // choice that continues.
            if (await InputService.GetChoiceAsync(inputParameters) == ButtonType.Negative)
                await ListLoyaltyRewards();
        }

        /// <summary>
        /// Logs an analytics event and opens the rewards screen for the current membership. The
        /// callback turns the returned selection into separate apply and un-apply calls.
        /// </summary>
        private Task ListLoyaltyRewards()
        {
            LogEvent("Loyalty", "ListBasketRewards");

            return ShowSubViewModel<LoyaltyRewardsViewModel, LoyaltyRewardsSelection, LoyaltyRewardsViewModel.NavigationParameters>(new
            LoyaltyRewardsViewModel.NavigationParameters(LoyaltyScheme.Membership.Id),
            async loyaltyRewards =>
            {
                // For new loyalty (offers smart ordering), update basket after finishing loyaltyViewModel with the definitive applied list
                var raiseLoyaltyChanged = false;

                OperationResult SuccessCallback()
                {
                    if (raiseLoyaltyChanged)
                    {
                        RaisePropertyChanged(() => LoyaltyScheme);
                        RaisePropertyChanged(() => LoyaltyLabel);
                    }

                    return OperationResult.NoMessage();
                }

                // SafeOperation here because the loyaltyViewModel, in case rewards are removed, will remove basket coupons too
                // this could cause some exceptions that need to be handled gracefully
                await SafeOperation(async () =>
                {
                    CurrentCommand = LoyaltyCommand;

                    // A null selection makes no server calls. The outer SafeOperation still
                    // succeeds, but raiseLoyaltyChanged stays false, so nothing is re-raised.
                    if (loyaltyRewards == null)
                        return;

                    // Only changes are sent. For example, AppliedLoyaltyRewards [X not applied, Y
                    // applied] and UnAppliedLoyaltyRewards [Z applied, id 7] give apply
                    // [X.Reference] and un-apply [7]. Y is already applied, so it is left
                    // untouched.
                    var rewardsToApply = loyaltyRewards.AppliedLoyaltyRewards
                        .Where(reward => !reward.Applied)
                        .Select(reward => reward.Reference)
                        .ToList();

                    var rewardsToUnApply = loyaltyRewards.UnAppliedLoyaltyRewards
                        .Where(reward => reward.Applied && reward.RewardId.HasValue)
                        .Select(reward => reward.RewardId.Value)
                        .ToList();

                    // The coupon is removed before rewards are modified, matching the overwrite
                    // warning. This nested operation has no busy selector of its own.
                    if (HasCouponDiscount)
                    {
                        await SafeOperation(async () =>
                        {
                            CurrentCommand = LoyaltyCommand;
                            await BasketService.RemoveCoupon();
                            CurrentCommand = null;
                        });
                    }

                    await SafeOperation(async () =>
                    {
                        CurrentCommand = LoyaltyCommand;
                        await BasketService.ModifyRewards(LoyaltyScheme.Membership.Id, rewardsToApply, rewardsToUnApply);
                        // Set only after ModifyRewards has returned, so SuccessCallback raises
                        // loyalty notifications only when the rewards call got that far.
                        raiseLoyaltyChanged = true;
                        CurrentCommand = null;
                    });

                    // The nested operations clear CurrentCommand to null, so it is set back to the
                    // loyalty command once they are done.
                    CurrentCommand = LoyaltyCommand;
                },
                    () => BasketUpdateInProgress,
                    onSuccess: SuccessCallback
                    );
            });
        }

        private async Task CreateLoyaltyMembership(string membershipNumber)
        {
            // Null, empty or whitespace input, such as a cancelled prompt, returns without calling
            // the service.
            if (string.IsNullOrWhiteSpace(membershipNumber))
            {
                return;
            }

            // The captured local lets the success callback, which runs after the operation, apply
            // the schemes the service returned.
            IList<LoyaltyScheme> schemes = null;

            OperationResult SuccessCallback()
            {
                LoyaltyScheme = schemes != null && schemes.Any() ? schemes.First() : null;

                return OperationResult.NoMessage();
            }

            await SafeOperation(
                async () =>
                {
                    CurrentCommand = LoyaltyCommand;
                    // The new membership is created under the id of the currently loaded scheme,
                    // so LoyaltyScheme must be non-null here.
                    schemes = await BasketService.CreateLoyaltyMembership(LoyaltyScheme.Id, membershipNumber);
                },
                () => BasketUpdateInProgress,
                onSuccess: SuccessCallback
                );
        }

        private async Task ApplyCouponAsync()
        {
            // Set inside ProceedWithCoupon when rewards were removed, so the success callback
            // knows to refresh the loyalty bindings.
            var raiseLoyaltyChanged = false;

            OperationResult successCallback()
            {
                if (raiseLoyaltyChanged)
                {
                    RaisePropertyChanged(() => LoyaltyScheme);
                    RaisePropertyChanged(() => LoyaltyLabel);
                }

                // Every exit of the apply flow publishes the finished message: the success
                // callback, the declined confirmation and the blank code.
                PublishCommandFinishedMessage();

                return OperationResult.NoMessage();
            }

            // A coupon replaces applied rewards, so the user confirms first when any rewards are
            // applied.
            if (HasAppliedRewards)
            {
                var inputParameters = new DialogParameters
                {
                    Title = Language.GetText("Basket_RedeemCouponPrompt"),
                    Message = Language.GetText("Basket_RedeemCouponDescription"),
                    PositiveButton = Language.GetText("Basket_DialogCancelPrompt"),
                    NegativeButton = Language.GetText("Basket_DialogOkPrompt")
                };

                // Positive is labelled Cancel here, so choosing it abandons the flow before the
                // code prompt.
                if (await InputService.GetChoiceAsync(inputParameters) == ButtonType.Positive)
                {
                    PublishCommandFinishedMessage();
                    return;
                }
            }

            var couponInputParameters = new InputDialogParameters
            {
                Title = Language.GetText("Basket_EnterCouponCode"),
                Hint = Language.GetText("Basket_CouponCodePlaceholder"),
                PositiveButton = Language.GetText("Basket_DialogOkPrompt"),
                NeutralButton = Language.GetText("Basket_DialogCancelPrompt"),
            };

            // The validator rejects whitespace-only codes, and the check below still handles a
            // cancelled prompt.
            var couponCode = await InputService.GetStringAsync(couponInputParameters, inputCode => !string.IsNullOrWhiteSpace(inputCode));

            if (string.IsNullOrWhiteSpace(couponCode))
            {
                PublishCommandFinishedMessage();
                return;
            }

            // Remove loyalty rewards if there is some applied, for coupon replacing them
            async Task ProceedWithCoupon()
            {
                // IsNullOrEmpty covers a null AppliedRewards list as well as an empty one.
                if (!CurrentBasket.AppliedRewards.IsNullOrEmpty())
                {
                    await SafeOperation(async () =>
                    {
                        await BasketService.RemoveAllRewards();
                        raiseLoyaltyChanged = true; // Hack to make new loyalty happy (offers smart ordering), since the final list is different from the selected one
                        CurrentCommand = null; // Remove right here the coupon command so the LoyaltyCommand shows up
                    });

                    // The nested operation cleared CurrentCommand, so the coupon command is
                    // restored before ApplyCoupon runs.
                    CurrentCommand = ModifyCouponCommand;
                }

                // ApplyCoupon runs inside the outer SafeOperation, after any rewards removal has
                // finished.
                await BasketService.ApplyCoupon(couponCode);
            }

            await SafeOperation(
                ProceedWithCoupon,
                () => BasketUpdateInProgress,
                onSuccess: successCallback
            );
        }

        private async Task RemoveCouponAsync()
        {
            // The dialog has only Neutral (cancel) and Negative (remove) buttons. Only Negative
            // leads to RemoveCoupon.
            var inputParameters = new DialogParameters
            {
                Title = Language.GetText("Basket_RemoveCouponPrompt"),
                NeutralButton = Language.GetText("Basket_DialogCancelPrompt"),
                NegativeButton = Language.GetText("Basket_DialogRemovePrompt")
            };

            if (await InputService.GetChoiceAsync(inputParameters) == ButtonType.Negative)
                await SafeOperation(BasketService.RemoveCoupon, () => BasketUpdateInProgress);

            // Published whether or not the coupon was removed.
            PublishCommandFinishedMessage();
        }

        private bool _basketUpdateInProgress;

        /// <summary>
        /// The setter turns the loading indicator on or off before storing the value.
        /// ModifyCouponCommand and TimeWantedCommand read it in their can-execute checks.
        /// </summary>
        public bool BasketUpdateInProgress
        {
            get => _basketUpdateInProgress;
            set
            {
                ToggleLoadingIndicator(Language.GetText("Basket_Update_Loading"), value);
                _basketUpdateInProgress = value;
                RaisePropertyChanged(() => BasketUpdateInProgress);
            }
        }

        private bool _isValidatingBasket;

        /// <summary>
        /// ValidateForm sets this to true. The failure branches, Checkout after ValidateBasket, and
        /// Checkout's finally block set it back to false.
        /// </summary>
        public bool IsValidatingBasket
        {
            get => _isValidatingBasket;
            set
            {
                ToggleLoadingIndicator(Language.GetText("Basket_Validate_Loading"), value);
                _isValidatingBasket = value;
                RaisePropertyChanged(() => IsValidatingBasket);
            }
        }

        private ICommand _displayCustomerHandoffChargeInfoCommand;

        /// <summary>
        /// The title embeds the restaurant-specific friendly name of "dispatch". The dialog is
        /// shown only while the basket is in dispatch mode, and otherwise only the finished message
        /// is published.
        /// </summary>
        public ICommand DisplayCustomerHandoffChargeInfoCommand =>
            _displayCustomerHandoffChargeInfoCommand ?? (_displayCustomerHandoffChargeInfoCommand =
                new MvxAsyncCommand(() =>
                {
                    CurrentCommand = DisplayCustomerHandoffChargeInfoCommand;

                    return DisplayInfoAsync(
                        Language.GetText("Basket_AboutDispatch", "dispatch".ToEntityType<DeliveryMode>().GetFriendlyDescription(Restaurant)),
                        Language.GetText("Dispatch_DeliveryChargeDescription"),
                        () => SupportsDispatchDeliveryChargeDescription);
                }));

        private ICommand _checkoutCommand;

        /// <summary>
        /// ValidateForm is passed as the validator. The can-execute check and the SafeOperation
        /// selector both use IsCheckingOut to keep checkout from overlapping.
        /// </summary>
        public ICommand CheckoutCommand => _checkoutCommand ?? (_checkoutCommand = AsyncValidatedCommand(
                    async (obj, token) => await SafeOperation(Checkout, () => IsCheckingOut),
                    ValidateForm,
        obj => !IsCheckingOut));

        /// <summary>
        /// A re-entry guard. A second Checkout call while one is running returns immediately, and
        /// the finally block re-opens it.
        /// </summary>
        private bool _allowCheckout = true;
        private async Task Checkout()
        {
            if (!_allowCheckout)
                return;

            _allowCheckout = false;
            CurrentCommand = CheckoutCommand;

            // Required custom fields come before checkout. When there are none, the upsell flag
            // decides which presentation bundle BeginCheckout receives.
            async Task ContinueCheckout()
            {
                if (CurrentBasket.ApplicableCustomFields().Any())
                {
                    await NavigationService.Navigate<BasketCustomFieldsViewModel>();
                }
                else
                {
                    if (CurrentBasket.IsUpsellEnabled)
                        await BeginCheckout(Restaurant, PresentationBundleFlagKeys.ClearModalStackAndContinueBundle);
                    else
                        await BeginCheckout(Restaurant, null);
                }
            }

            // Cached option selections and the basket choice are dropped before validating, so
            // later screens cannot reuse them.
            StateManager.OptionSelectionItemsCache = null;
            StateManager.BasketChoice = null;
            try
            {
                var validationResult = await BasketService.ValidateBasket();
                // The validating indicator is turned off as soon as the server answers, before any
                // upsell or navigation starts.
                IsValidatingBasket = false;

                // The upsell is offered at most once per basket (WasUpsold), only when it is
                // enabled, and only when the server returned at least one group.
                if (!CurrentBasket.WasUpsold &&
                    CurrentBasket.IsUpsellEnabled &&
                    validationResult.UpsellGroups != null &&
                    validationResult.UpsellGroups.Any())
                {
                    // The groups are passed to UpsellViewModel as a JSON string in its navigation
                    // parameters.
                    var json = _jsonConverter.SerializeObject(validationResult.UpsellGroups);
                    // Checkout continues after the upsell screen returns, whatever its result. The
                    // "__START_MODAL_STACK__" hint goes with that navigation.
                    await ShowSubViewModel<UpsellViewModel, bool, UpsellViewModel.NavigationParameters>
                    (new UpsellViewModel.NavigationParameters(json),
                        itemsAdded => ContinueCheckout(),
                        new Dictionary<string, string>
                        {
                            { "__START_MODAL_STACK__", "" },
                        });
                }
                else
                {
                    // Finished upsell and basket validation, refresh to get all applied fees of basket
                    await BasketService.RefreshBasket();
                    await ContinueCheckout();
                }
            }
            finally
            {
                // Runs even when validation throws, so neither the guard nor the indicator stays
                // stuck.
                _allowCheckout = true;
                IsValidatingBasket = false;
            }
        }

        /// <summary>
        /// Checks are ordered, and the first failure wins. Each failure clears the indicator and
        /// points CurrentCommand at the related control. For example, an empty basket at an
        /// advance-only restaurant with no time chosen reports the wanted-time error, not the
        /// empty-basket error.
        /// </summary>
        private CommandValidationResult ValidateForm()
        {
            IsValidatingBasket = true;

            if (CurrentBasket.TimeWanted == null && RestaurantOnlySupportsAdvanceTimeMode)
            {
                CurrentCommand = TimeWantedCommand;
                IsValidatingBasket = false;
                return CommandValidationLocalizedFailure("Basket_Validation_WantedTimeError");
            }

            if (CurrentBasket.Products == null || !CurrentBasket.Products.Any())
            {
                CurrentCommand = CheckoutCommand;
                IsValidatingBasket = false;
                return CommandValidationLocalizedFailure("Basket_Validation_NoProductsError");
            }

            // On success IsValidatingBasket stays true, and Checkout clears it once the server
            // validation finishes.
            return CommandValidationResult.Success();
        }

        /// <summary>
        /// Recomputed from the clock on every read, so two reads a few minutes apart can differ.
        /// </summary>
        public DateTime LocalAdvanceOrderTimeMinimum => DateTime.Now.ToNearestMinuteInterval(WantedTimeIntervalMinutes);

        /// <summary>
        /// With AdvanceOrderDays 0, ordering is limited to the same day, up to 23:45, the last
        /// 15-minute slot. Otherwise the limit is the minimum plus that many days. For example, a
        /// minimum of 10:15 with 3 days gives 10:15 three days later.
        /// </summary>
        public DateTime LocalAdvanceOrderTimeMaximum
        {
            get
            {
                if (Restaurant.AdvanceOrderDays == 0)
                    return new DateTime(LocalAdvanceOrderTimeMinimum.Year, LocalAdvanceOrderTimeMinimum.Month, LocalAdvanceOrderTimeMinimum.Day, 23, 45, 0);

                return LocalAdvanceOrderTimeMinimum.AddDays(Restaurant.AdvanceOrderDays);
            }
        }

        private ICommand _timeWantedCommand;

        /// <summary>
        /// An advance-only restaurant skips the mode list and opens the date picker directly.
        /// Otherwise the user picks a mode, with the current one pre-selected.
        /// </summary>
        public ICommand TimeWantedCommand => _timeWantedCommand ?? (_timeWantedCommand = new MvxAsyncCommand(
            async () =>
            {
                CurrentCommand = TimeWantedCommand;

                if (RestaurantOnlySupportsAdvanceTimeMode)
                {
                    await SetTimeWantedAdvanceAsync();
                }
                else
                {
                    var selectedIndex = await InputService.GetChoiceListAsync(new ChoiceListDialogParameters
                    {
                        Title = Language.GetText("Basket_WantedTimePrompt"),
                        NeutralButton = Language.GetText("Basket_DialogCancelPrompt"),
                        Choices = Restaurant.SupportedTimeModes.Select(timeMode => timeMode.GetFriendlyDescription(Language, Restaurant)).ToList(),
                        SelectedIndex = Restaurant.SupportedTimeModes.IndexOf(CurrentBasket.TimeMode)
                    });

                    // A null index means the dialog was cancelled, so the basket is not changed.
                    if (selectedIndex == null)
                    {
                        PublishCommandFinishedMessage();
                        return;
                    }

                    var selectedTimeMode = (string)Restaurant.SupportedTimeModes.ElementAtOrDefault(selectedIndex.Value);

                    // The chosen index is mapped back through the same SupportedTimeModes order
                    // used to build the choices. Any mode without a handler below only publishes
                    // the finished message.
                    switch (selectedTimeMode)
                    {
                        case "asap":
                            await SetTimeWantedAsapAsync();
                            break;
                        case "advance":
                            await SetTimeWantedAdvanceAsync();
                            break;
                        case "manualfire":
                            await SetTimeWantedManualFireAsync();
                            break;
                        default:
                            PublishCommandFinishedMessage();
                            break;
                    }
                }
            },
            () => TimeWantedIsEditable && !BasketUpdateInProgress));

        private async Task SetTimeWantedAsapAsync()
        {
            await SafeOperation(BasketService.SetWantedAsap, () => BasketUpdateInProgress);
        }

        private async Task SetTimeWantedAdvanceAsync()
        {
            // The earliest allowed time is the later of the rounded current time and the rounded
            // earliest ready time.
            var roundedReadyTime = CurrentBasket.EarliestReadyTime.ToNearestMinuteInterval(WantedTimeIntervalMinutes);
            var earliestOrderTime = LocalAdvanceOrderTimeMinimum > roundedReadyTime ? LocalAdvanceOrderTimeMinimum : roundedReadyTime;
            // A null TimeWanted compares false, so the earliest time is used. For example, with
            // earliest 12:30, a TimeWanted of 12:15 opens at 12:30, while 13:00 opens at 13:00.
            var initialOrderTime = CurrentBasket.TimeWanted > earliestOrderTime ? CurrentBasket.TimeWanted.Value : earliestOrderTime;

            var selectedOrderTime = await InputService.GetDateTimeAsync(new DateTimeDialogParameters
            {
                InitialDate = initialOrderTime,
                MinimumDate = earliestOrderTime,
                MaximumDate = LocalAdvanceOrderTimeMaximum,
                Title = Language.GetText("Basket_WantedTimePrompt"),
                PositiveButton = Language.GetText("Basket_DialogDonePrompt"),
                NegativeButton = Language.GetText("Basket_DialogCancelPrompt"),
            });

            // Cancelling the picker leaves the wanted time unchanged.
            if (selectedOrderTime == null)
            {
                PublishCommandFinishedMessage();
                return;
            }

            await SafeOperation(() => BasketService.SetWantedTime(selectedOrderTime.Value), () => BasketUpdateInProgress);
        }

        private async Task SetTimeWantedManualFireAsync()
        {
            await SafeOperation(BasketService.SetWantedManualFire, () => BasketUpdateInProgress);
        }

        private ICommand _orderTypeCommand;

        /// <summary>
        /// Unlike TimeWantedCommand, this command has no can-execute rule. Delivery and dispatch
        /// first collect an address, and every other mode is set directly.
        /// </summary>
        public ICommand OrderTypeCommand => _orderTypeCommand ?? (_orderTypeCommand = new MvxAsyncCommand(
            async () =>
            {
                CurrentCommand = OrderTypeCommand;

                var selectedIndex = await InputService.GetChoiceListAsync(new ChoiceListDialogParameters
                {
                    Title = Language.GetText("Basket_PickupTypePrompt"),
                    NeutralButton = Language.GetText("Basket_DialogCancelPrompt"),
                    Choices = SupportedDeliveryModes.Select(deliveryMode => deliveryMode.GetFriendlyDescription(Restaurant)).ToList(),
                    SelectedIndex = SupportedDeliveryModes.IndexOf(CurrentBasket.DeliveryMode),
                });

                if (selectedIndex == null)
                {
                    PublishCommandFinishedMessage();
                    return;
                }

                // The index is mapped back through SupportedDeliveryModes, the same list the
                // choices were built from. An unhandled mode only publishes the finished message.
                var selectedOrderType = (string)SupportedDeliveryModes.ElementAtOrDefault(selectedIndex.Value);

                switch (selectedOrderType)
                {
                    case "pickup":
                        await SetOrderTypePickupAsync();
                        break;
                    case "delivery":
                        await ListDeliveryAddresses();
                        break;
                    case "curbside":
                        await SetOrderTypeCurbsideAsync();
                        break;
                    case "dispatch":
                        await ListDispatchAddresses();
                        break;
                    case "drivethru":
                        await SetOrderTypeDriveThruAsync();
                        break;
                    case "dinein":
                        await SetOrderTypeDineInAsync();
                        break;
                    default:
                        PublishCommandFinishedMessage();
                        break;
                }
            }));

        private Task SetOrderTypePickupAsync() => SafeOperation(BasketService.SetPickupMode, () => BasketUpdateInProgress);

        private Task SetOrderTypeCurbsideAsync() => SafeOperation(BasketService.SetCurbsideMode, () => BasketUpdateInProgress);

        private Task SetOrderTypeDriveThruAsync() => SafeOperation(BasketService.SetDriveThruMode, () => BasketUpdateInProgress);

        private Task SetOrderTypeDineInAsync() => SafeOperation(BasketService.SetDineInMode, () => BasketUpdateInProgress);

        /// <summary>
        /// Called with the address chosen on the address screens, so delivery mode is set together
        /// with its address in one call.
        /// </summary>
        private Task SetOrderTypeDeliveryAsync(DeliveryAddress deliveryAddress)
        {
            return SafeOperation(
                () => BasketService.SetDeliveryMode(deliveryAddress),
                () => BasketUpdateInProgress
            );
        }

        private Task SetOrderTypeDispatchAsync(DeliveryAddress deliveryAddress)
        {
            return SafeOperation(
                () => BasketService.SetDispatchMode(deliveryAddress),
                () => BasketUpdateInProgress
            );
        }

        private bool _viewModelResumed;
        /// <summary>
        /// OnResume sets this to true, and it is exposed for binding.
        /// </summary>
        public bool ViewModelResumed
        {
            get => _viewModelResumed;
            set
            {
                _viewModelResumed = value;
                RaisePropertyChanged(() => ViewModelResumed);
            }
        }

        private ICommand _removeProductCommand;

        /// <summary>
        /// Removal runs on the main thread. The local product is dropped from
        /// CurrentBasket.Products only in the success callback, after the server has removed it.
        /// </summary>
        public ICommand RemoveProductCommand => _removeProductCommand ?? (_removeProductCommand = new MvxAsyncCommand<BasketProduct>(async basketProduct =>
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await SafeOperation(
                    async () =>
                    {
                        CurrentCommand = RemoveProductCommand;
                        await BasketService.RemoveBasketProduct(basketProduct.Id);
                    },
                    () => BasketUpdateInProgress,
                    onSuccess: () =>
                    {
                        CurrentBasket.Products.Remove(basketProduct);

                        return OperationResult.NoMessage();
                    }
                );
            });
        }));

        private ICommand _toggleEditModeCommand;

        /// <summary>
        /// A synchronous toggle. EditModeText is raised by hand because it is computed from
        /// IsEditing.
        /// </summary>
        public ICommand ToggleEditModeCommand => _toggleEditModeCommand ?? (_toggleEditModeCommand = new MvxCommand(() =>
        {
            CurrentCommand = ToggleEditModeCommand;
            IsEditing = !IsEditing;
            RaisePropertyChanged(() => EditModeText);
            PublishCommandFinishedMessage();
        }));

        /// <summary>
        /// Empty whenever the basket has no products, regardless of edit mode.
        /// </summary>
        public string EditModeText => IsEditing && HasProducts ? Language.GetText("EditMode_IsEditing") : !IsEditing && HasProducts ? Language.GetText("EditMode_NotEditing") : string.Empty;
        public string EditModeAdaText => IsEditing ? Language.GetText("Ada_EditMode_StateChange_DefaultOn") : Language.GetText("Ada_EditMode_StateChange_DefaultOff");

        private bool _isEditing = false;
        public bool IsEditing
        {
            get => _isEditing;
            // SetProperty raises the change notification for IsEditing when the value changes.
            set => SetProperty(ref _isEditing, value);
        }

        public bool IsEditingBasketProduct { get; set; } = false;

        private ICommand _listAddressesCommand;

        /// <summary>
        /// Opens the address screen for the basket's current mode. For modes without an address, it
        /// shows a dialog, logs an error with the same text, and publishes the finished message.
        /// </summary>
        public ICommand ListAddressesCommand => _listAddressesCommand ?? (_listAddressesCommand = new MvxAsyncCommand(
            async () =>
            {
                CurrentCommand = ListAddressesCommand;

                switch ((string)CurrentBasket.DeliveryMode)
                {
                    case "dispatch":
                        await ListDispatchAddresses();
                        break;
                    case "delivery":
                        await ListDeliveryAddresses();
                        break;
                    default:
                        await InputService.GetChoiceAsync(new DialogParameters
                        {
                            Message = Language.GetText("Basket_DeliveryNotSupported"),
                            PositiveButton = Language.GetText("DefaultDialogOKText")
                        });

                        Logger.Error(new Exception(Language.GetText("Basket_DeliveryNotSupported")));

                        PublishCommandFinishedMessage();
                        break;
                }
            }));

        /// <summary>
        /// A user who is not signed in goes straight to adding a new address, and a signed-in user
        /// picks from saved addresses. Either result sets delivery mode.
        /// </summary>
        private Task ListDeliveryAddresses()
        {
            return CurrentUser == null
                ? ShowNextSubViewModel<AddNewDeliveryAddressViewModel, AddNewDeliveryAddressViewModel.NavigationParameters>(
                    new AddNewDeliveryAddressViewModel.NavigationParameters(), SetOrderTypeDeliveryAsync)
                : ShowNextSubViewModel<DeliveryAddressesViewModel, DeliveryAddressesViewModel.NavigationParameters>(
                    new DeliveryAddressesViewModel.NavigationParameters(), SetOrderTypeDeliveryAsync);
        }

        /// <summary>
        /// Same routing as ListDeliveryAddresses, but the chosen address sets dispatch mode
        /// instead.
        /// </summary>
        private Task ListDispatchAddresses()
        {
            return CurrentUser == null
                ? ShowNextSubViewModel<AddNewDeliveryAddressViewModel, AddNewDeliveryAddressViewModel.NavigationParameters>(
                    new AddNewDeliveryAddressViewModel.NavigationParameters(), SetOrderTypeDispatchAsync)
                : ShowNextSubViewModel<DeliveryAddressesViewModel, DeliveryAddressesViewModel.NavigationParameters>(
                    new DeliveryAddressesViewModel.NavigationParameters(), SetOrderTypeDispatchAsync);
        }

        /// <summary>
        /// A new command is built on each read. It opens the vendor info popup for this restaurant
        /// with the second parameter false.
        /// </summary>
        public ICommand ShowInfoCommand => new MvxAsyncCommand(() => ShowPopupViewModel<VendorInfoViewModel, VendorInfoViewModel.NavigationParameters>(new VendorInfoViewModel.NavigationParameters(Restaurant.Id, false)));

        private ICommand _transferCommand;

        /// <summary>
        /// A restaurant that does not support transfers ends the command at once with the -1
        /// finished message. Otherwise the user picks another location, and the basket is moved
        /// there.
        /// </summary>
        public ICommand TransferCommand => _transferCommand ?? (_transferCommand = new MvxAsyncCommand(() =>
        {
            CurrentCommand = TransferCommand;

            if (!Restaurant.SupportsBasketTransfers)
            {
                PublishCommandFinishedMessage(-1);
                return Task.CompletedTask;
            }

            return ShowSubViewModel<GetLocationResultViewModel, BindableRestaurant, GetLocationResultViewModel.NavigationParameters>(
                new GetLocationResultViewModel.NavigationParameters(), restaurant =>
                {
                    BasketTransferResult transferResult = null;

                    return SafeOperation(
                        async () =>
                        {
                            // A null restaurant means no location was picked. transferResult stays
                            // null, and the success callback returns without a message.
                            if (restaurant == null) { return; }
                            transferResult = await BasketService.Transfer(restaurant.Id);
                        },
                        () => BasketUpdateInProgress,
                        false,
                        BasketTransferErrorHandler,
                        null,
                        async () =>
                        {
                            if (transferResult is null)
                            {
                                return OperationResult.NoMessage();
                            }

                            // When every item transferred, the navigation stack is cleared and a
                            // fresh basket screen is shown.
                            if (transferResult.ItemsNotTransferred.IsNullOrEmpty())
                            {
                                await ClearStackAndShowViewModel<BasketViewModel, NavigationParameters>(null);
                                return OperationResult.NoMessage();
                            }

                            var itemsNotTransferred = transferResult.ItemsNotTransferred;
                            // The singular or plural message key depends on the count. Humanizer
                            // joins the item names using the localized separator text, and the
                            // resulting list is formatted into that message. Closing the message
                            // also clears the stack and shows the basket.
                            var messageKey = itemsNotTransferred.Count == 1 ? "Basket_SingleItemNotTransferred" : "Basket_MultipleItemsNotTransferred";
                            var messageSuffix = Language.GetText(messageKey);
                            var itemSeparator = Language.GetText("Basket_ItemsNotTransferredSeparator");
                            return OperationResult.ShowInfo(string.Format(messageSuffix, itemsNotTransferred.Humanize(itemSeparator)), () => ClearStackAndShowViewModel<BasketViewModel, NavigationParameters>(null));
                        },
                        true);
                });
        }));

        private ICommand _manualFireTutorialCommand;

        public ICommand ManualFireTutorialCommand => _manualFireTutorialCommand ?? (_manualFireTutorialCommand =
            new MvxAsyncCommand(async () =>
            {
                CurrentCommand = ManualFireTutorialCommand;

                var parameters = new DialogParameters
                {
                    Title = Restaurant.GetAboutManualFire(Language),
                    Message = Language.GetText("ManualFire_Tutorial"),
                    PositiveButton = Language.GetText("Basket_DialogOkPrompt")
                };

                await InputService.GetChoiceAsync(parameters);

                PublishCommandFinishedMessage();
            }));

        /// <summary>
        /// Returning true marks the failure handled here and reports it; any exception that is not
        /// an MellaniaApiException returns false and is left to the caller's normal error handling.
        /// </summary>
        private bool BasketTransferErrorHandler(Exception exception)
        {
            // We only deal with Olo-specific Api exceptions in the app layer
            if (!(exception is MibeRex.Exceptions.MellaniaApiException))
                return false;

            // The exception is wrapped in ExceptionMessagePayload and reported here.
            ReportError(new ExceptionMessagePayload(exception));
            return true;
        }

        /// <summary>
        /// Wraps ShowSubViewModel for address screens. A null address, such as from a cancelled
        /// screen, completes without calling onResult, so the delivery or dispatch mode is left
        /// unchanged.
        /// </summary>
        private Task ShowNextSubViewModel<T, TParam>(TParam param, Func<DeliveryAddress, Task> onResult)
            where T : ViewModelBase, IReturn<DeliveryAddress>, IMvxViewModel<TParam>
            where TParam : SubViewModelParametersBase
        {
            return ShowSubViewModel<T, DeliveryAddress, TParam>(param, deliveryAddress =>
            {
                if (deliveryAddress == null)
                    return Task.CompletedTask;

                return onResult(deliveryAddress);
            });
        }

        private async Task DisplayInfoAsync(string title, string message, Func<bool> canShowInfo)
        {
            // The predicate is evaluated when the command runs, not when it was created. The
            // finished message is published on both paths.
            if (!canShowInfo())
            {
                PublishCommandFinishedMessage();
                return;
            }

            var dialogParameters = new DialogParameters
            {
                Title = title,
                Message = message,
                PositiveButton = Language.GetText("Button_Ok")
            };

            await _inputService.GetChoiceAsync(dialogParameters);

            PublishCommandFinishedMessage();
        }

        public override void OnResume()
        {
            base.OnResume();
            ViewModelResumed = true;
        }

        protected override void OnDispose()
        {
            // The token is null when initialization failed or the restaurant does not support
            // online ordering, because no subscription was made in those cases.
            if (_basketToken != null)
            {
                Messenger?.Unsubscribe<BasketChangedMessage>(_basketToken);
                _basketToken = null;
            }

            base.OnDispose();
        }
    }
}
