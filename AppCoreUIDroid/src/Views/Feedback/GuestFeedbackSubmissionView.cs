using AppCore.ViewModels.Feedback;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Feedback
{
    /// <summary>
    /// Feedback form for a guest, who also gives a name and email address.
    /// </summary>
    public class GuestFeedbackSubmissionView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Feedback_GuestSubmission;

        private GuestFeedbackSubmissionViewModel ViewModel => (GuestFeedbackSubmissionViewModel) base.ViewModel;
    }
}
