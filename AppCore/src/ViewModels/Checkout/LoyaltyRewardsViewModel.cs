/*
 * Loads the loyalty rewards that qualify for a membership and lets the user pick at most one
 * before handing a split of applied and unapplied rewards back to the caller. Prepare must run
 * before Initialize, because Initialize reads the membership id from the stored parameters.
 * Initialize fetches the rewards on a background task inside SafeOperation, wraps each one in a
 * BindableLoyaltyReward and publishes the list through LoyaltyRewards. The selection command edits
 * the IsSelected flags on that list. The apply command reads those flags to build the returned
 * LoyaltyRewardsSelection, and cancel returns null instead.
 */
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.Configuration;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AppCore.ViewModels.Checkout
{
    public class LoyaltyRewardsViewModel : ViewModelBase, IReturn<LoyaltyRewardsSelection>, IMvxViewModel<LoyaltyRewardsViewModel.NavigationParameters>
    {
        public LoyaltyRewardsViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine) 
            : base(
                messenger,
                basketService,
                configuration,
                userService,
                logger,
                analyticsEngine)
        {
        }

        private NavigationParameters _parameters;
        private IList<BindableLoyaltyReward> _loyaltyRewards;
        
        public override async Task Initialize()
        {
            await SafeOperation(
                Task.Run(async () => 
                {
                    // The membership id comes from the parameters stored by Prepare, so a null
                    // _parameters here fails inside the wrapped task.
                    var loyaltyRewards = await BasketService.GetQualifyingLoyaltyRewards(_parameters.MembershipId);
                    // The list is replaced as a whole, and the setter raises PropertyChanged so
                    // the bound view picks up the new items.
                    LoyaltyRewards = loyaltyRewards.Select(reward => new BindableLoyaltyReward(reward)).ToList();

                    InitSubViewModel(_parameters);
                }),
                errorHandler: InitResultError,
                onSuccess: InitResultSuccess);

            await base.Initialize();
        }

        public IList<BindableLoyaltyReward> LoyaltyRewards 
        { 
            get => _loyaltyRewards; 
            private set
            { 
                _loyaltyRewards = value; RaisePropertyChanged(() => LoyaltyRewards); 
            } 
        }

        public IMvxCommand<BindableLoyaltyReward> SelectLoyaltyRewardCommand => new MvxCommand<BindableLoyaltyReward>(OnLoyaltyRewardSelected);

        public override ICommand CancelCommand => new MvxAsyncCommand(() => ReturnResult(null));

        public ICommand ApplyRewardsCommand => new MvxAsyncCommand(OnLoyaltyRewardsApplied);

        /// <summary>
        /// The new state is captured before the loop, because the loop also clears the tapped
        /// reward. For example, if A is selected and B is tapped, all flags are cleared and only B
        /// becomes selected. Tapping A again leaves nothing selected.
        /// </summary>
        private void OnLoyaltyRewardSelected(BindableLoyaltyReward loyaltyReward)
        {
            // Deselect all other rewards
            var isSelected = !loyaltyReward.IsSelected;
            foreach (var reward in LoyaltyRewards)
            {
                reward.IsSelected = false;
            }

            loyaltyReward.IsSelected = isSelected;
        }

        private Task OnLoyaltyRewardsApplied()
        {
            // Every reward lands in exactly one of the two lists, in the order of LoyaltyRewards.
            // For example, rewards A, B and C with B selected give Applied [B] and UnApplied [A,
            // C].
            var result = new LoyaltyRewardsSelection
            {
                AppliedLoyaltyRewards = LoyaltyRewards
                    .Where(reward => reward.IsSelected)
                    .Select(reward => reward.Reward)
                    .ToList(),
                UnAppliedLoyaltyRewards = LoyaltyRewards
                    .Where(reward => !reward.IsSelected)
                    .Select(reward => reward.Reward)
                    .ToList()
            };

            LogEvent("Loyalty", "ApplyRewards");

            return ReturnResult(result);
        }        

        public void Prepare(NavigationParameters parameter) => _parameters = parameter;

        public class NavigationParameters : SubViewModelParametersBase
        {
            public NavigationParameters()
            {
                
            }

            public NavigationParameters(long membershipId)
            {
                MembershipId = membershipId;
            }

            public long MembershipId { get; set; }
        }
    }
}
