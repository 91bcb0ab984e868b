/*
 * Lets the user say whether general feedback concerns no particular restaurant or one picked from
 * a location search. It records that choice in the FeedbackData and moves on to the guest or
 * logged-in submission screen. Both commands end in ContinueFeedbackFlow, which picks the screen
 * by whether CurrentUser is set.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Vendor;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace AppCore.ViewModels.Feedback
{
    [DoesNotRequireLoading]
    public class FeedbackContextViewModel : FeedbackViewModelBase, IMvxViewModel<FeedbackViewModelBase.FeedbackData>
    {
        #region Constructors

        public FeedbackContextViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine) 
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }
        #endregion

        #region Commands

        public ICommand GeneralFeedbackCommand => new MvxAsyncCommand(async () =>
        {
            // A VendorId of 0 is what the submission step reads as no restaurant, so it attaches
            // none; the name is cleared to match.
            Data.VendorId = 0;
            Data.VendorName = null;
            await ContinueFeedbackFlow();
        });

        public ICommand SelectRestaurantCommand => new MvxAsyncCommand(() => 
            ShowSubViewModel<GetLocationResultViewModel, BindableRestaurant, GetLocationResultViewModel.NavigationParameters>(new GetLocationResultViewModel.NavigationParameters(), 
                async restaurant =>
                {
                    // A null result leaves Data unchanged and does not move the flow on.
                    if (restaurant == null)
                        return;

                    Data.VendorId = restaurant.Id;
                    Data.VendorName = restaurant.Name;
                    await ContinueFeedbackFlow();
                }));

        #endregion

        public void Prepare(FeedbackData data)
        {
            Data = data;
        }

        #region Private Functions

        /// <summary>
        /// This is the same guest-or-user split the category step uses for order feedback; a null
        /// CurrentUser leads to the guest form, which asks for a name and email.
        /// </summary>
        private async Task ContinueFeedbackFlow()
        {
            if (CurrentUser == null)
            {
                await NavigationService.Navigate<GuestFeedbackSubmissionViewModel, FeedbackData>(Data);
            }
            else
            {
                await NavigationService.Navigate<UserFeedbackSubmissionViewModel, FeedbackData>(Data);
            }
        }

        #endregion
    }
}
