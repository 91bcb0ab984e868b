using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace AppCore.ViewModels.Feedback
{
    /// <summary>
    /// Second step of the feedback flow: the user picks a category.
    /// </summary>
    [DoesNotRequireLoading]
    public class FeedbackCategoryViewModel : FeedbackViewModelBase, IMvxViewModel<FeedbackViewModelBase.FeedbackData>
    {
        #region Constructors

        public FeedbackCategoryViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine) 
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }

        #endregion

        #region Commands

        /// <summary>
        /// A new command is created on every read of this property.
        /// </summary>
        public ICommand SelectCategoryCommand => new MvxAsyncCommand<string>(async category =>
        {
            Data.Category = category;

            // Continue navigating to next part of feedback flow (if no OrderId, this means
            // we are leaving a general feedback type)
            if (string.IsNullOrEmpty(Data.OrderId))
            {
                // General feedback goes on to choose a restaurant. Feedback on an order skips that
                // step and goes straight to submission.
                await NavigationService.Navigate<FeedbackContextViewModel, FeedbackData>(Data);
                return;
            }

            // User not logged in
            if (CurrentUser == null)
            {
                // Go to guest flow
                await NavigationService.Navigate<GuestFeedbackSubmissionViewModel, FeedbackData>(Data);
            }
            // User is logged in
            else
            {
                // Go to logged-in flow
                await NavigationService.Navigate<UserFeedbackSubmissionViewModel, FeedbackData>(Data);
            }
        });

        #endregion

        public void Prepare(FeedbackData data)
        {
            Data = data;
        }
    }
}
