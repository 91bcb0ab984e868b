/*
 * Submission screen for signed-in users: the sender is identified by the current user's auth token
 * instead of a name and email, and a successful send is logged as a user submission.
 */
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex;

namespace AppCore.ViewModels.Feedback
{
    [UserRequired]
    public class UserFeedbackSubmissionViewModel : FeedbackSubmissionBase, IMvxViewModel<FeedbackViewModelBase.FeedbackData>
    {
        #region Constructors

        public UserFeedbackSubmissionViewModel(IMvxMessenger messenger, IBasketService basketService, 
            IAppConfiguration configuration, IUserService userService, IFeedbackDataProvider dataProvider,
            ILogger logger, IAnalyticsDispatcher analyticsEngine) 
            : base(messenger, basketService, configuration, userService, dataProvider, logger, analyticsEngine)
        {
        }

        #endregion

        public void Prepare(FeedbackData data)
        {
            Data = data;
        }

        #region Functions

        protected override void ApplySubmissionOptions(IFeedbackSubmissionBuilder builder)
        {
            // The flow steps route here only when CurrentUser is not null, and its AuthToken is
            // read at send time.
            builder.ForUser(CurrentUser.AuthToken);
        }

        protected override void OnSuccessfulSubmission()
        {
            LogEvent("Feedback", "Submitted", "User", null);
        }

        #endregion
    }
}
