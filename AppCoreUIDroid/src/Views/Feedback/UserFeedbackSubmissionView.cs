/*
 * Shows the feedback form for a signed-in user from its layout, whose bindings do the work.
 */
using AppCore.ViewModels.Feedback;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Feedback
{
    /// <summary>
    /// Feedback form for a signed-in user.
    /// </summary>
    public class UserFeedbackSubmissionView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Feedback_UserSubmission;

        private UserFeedbackSubmissionViewModel ViewModel => (UserFeedbackSubmissionViewModel) base.ViewModel;
    }
}
