/*
 * Shows a single loyalty reward and applies it to the current basket. Navigation calls Prepare
 * first to store the parameters. Initialize then deserializes the offer from its JSON text and
 * copies the vendor id, reporting the outcome through InitResultSuccess or InitResultError.
 * ApplyOfferCommand picks one of three basket paths based on what the basket already holds, and on
 * success navigates to the vendor menu for the same vendor. ApplyingOffer is the busy flag handed
 * to SafeOperation, and setting it also toggles the loading indicator.
 */
using AppCore.Services;
using AppCore.Configuration;
using AppCore.ViewModels.Base;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex;
using MibeRex.Entities;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Logging;
using System.Collections.Generic;
using AppCore.Extensions;
using AppCore.ViewModels.Vendor;

namespace AppCore.ViewModels.User
{
    public class OfferDetailsViewModel : ViewModelBase, IMvxViewModel<OfferDetailsViewModel.NavigationParameters>
    {
        /// <summary>
        /// The offer travels as a JSON string, which OffersListViewModel produces by serializing
        /// the chosen LoyaltyReward.
        /// </summary>
        public class NavigationParameters
        {
            public string Offer { get; set; }
            public long VendorId { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(string offer, long vendorId)
            {
                Offer = offer;
                VendorId = vendorId;
            }
        }

        private NavigationParameters _parameters;

        private readonly IMvxJsonConverter _jsonConverter;
        
        public long VendorId { get; set; }

        public OfferDetailsViewModel(IMvxMessenger messenger, IBasketService basketService, ISearchService searchService, 
                                     IAppConfiguration configuration, IUserService userService, ILogger logger,
                                     IAnalyticsDispatcher analyticsEngine, IMvxJsonConverter jsonConverter)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _jsonConverter = jsonConverter;
        }

        public override Task Initialize()
        {
            // If Prepare has not run, reading _parameters throws inside this try, so it is
            // reported through InitResultError just like a malformed offer.
            try
            {
                Offer = _jsonConverter.DeserializeObject<LoyaltyReward>(_parameters.Offer);
                VendorId = _parameters.VendorId;
                
                // A null deserialization result is turned into an exception so it takes the same
                // error path as a parse failure.
                if (Offer == null) throw new Exception("Invalid offer passed to OfferDetailsViewModel");
                
                InitResultSuccess();
            }
            catch (Exception e)
            {
                InitResultError(e);
            }

            // The base initialization runs whether the offer loaded or not.
            return base.Initialize();
        }

        private LoyaltyReward _offer;
        public LoyaltyReward Offer
        {
            get { return _offer; }
            private set
            {
                _offer = value;
                RaisePropertyChanged(() => Offer);
            }
        }

        private bool _applyingOffer;
        public bool ApplyingOffer
        {
            get { return _applyingOffer; }
            set
            {
                ToggleLoadingIndicator(Language.GetText("OfferDetails_ApplyOffer_Loading"), value);
                SetProperty(ref _applyingOffer, value);
            }
        }

        /// <summary>
        /// Only the first applied reward is returned; the result is null when there is no basket or
        /// no applied-rewards list.
        /// </summary>
        public LoyaltyReward CurrentlyAppliedReward => CurrentBasket?.AppliedRewards?.FirstOrDefault();

        /// <summary>
        /// Any nonzero CouponDiscount counts as an applied coupon; a missing basket counts as none.
        /// </summary>
        public bool IsCouponApplied => CurrentBasket != null && CurrentBasket.CouponDiscount != 0;

        private ICommand _applyOfferCommand;
        /// <summary>
        /// The command is created once and cached, so the CurrentCommand assignment below always
        /// stores the same instance.
        /// </summary>
        public ICommand ApplyOfferCommand => _applyOfferCommand ?? (_applyOfferCommand = new MvxAsyncCommand(async () =>
        {
            CurrentCommand = ApplyOfferCommand;

            // Passed as onSuccess, so navigation to the vendor's menu is tied to the operation
            // finishing without error.
            Func<OperationResult> successCallback = () =>
            {
                NavigationService.Navigate<VendorMenuViewModel, VendorMenuViewModel.NavigationParameters>(new VendorMenuViewModel.NavigationParameters(VendorId));
                return OperationResult.NoMessage();
            };
            
            await SafeOperation(Task.Run(async () =>
            {
                // Path one: a reward is already applied, so the new offer is combined with it
                // through ModifyRewards.
                if (CurrentlyAppliedReward != null)
                {
                    // If this offer's Reference is already applied, the task completes normally
                    // without changing the basket.
                    if (CurrentBasket.AppliedRewards.Select(reward => reward.Reference).Contains(Offer.Reference)) return;
                    
                    // Only rewards that have a RewardId are kept. For example, applied rewards
                    // with ids 7 and null yield the list [7].
                    var appliedOffer = CurrentBasket.AppliedRewards.Where(reward => reward.RewardId != null)
                                                            .Select(reward => reward.RewardId.Value).ToList();
                    await BasketService.ModifyRewards(Offer.MembershipId, new List<string> {Offer.Reference}, appliedOffer);
                }
                else if (IsCouponApplied)
                {
                    // Path two: the coupon is removed first, then the offer is applied.
                    await BasketService.RemoveCoupon();
                    await BasketService.ApplyOffer(Offer, VendorId);
                }
                else
                {
                    // Path three: a basket with no products (null or empty) is closed before the
                    // offer is applied; if there is no basket, this step is skipped.
                    if (CurrentBasket != null && CurrentBasket.Products.IsNullOrEmpty()) BasketService.CloseBasket();
                    await BasketService.ApplyOffer(Offer, VendorId);
                }
            }), operationFlag: () => ApplyingOffer, onSuccess: successCallback);
        }));

        public void Prepare(NavigationParameters parameter)
        {
            _parameters = parameter;
        }
    }
}
