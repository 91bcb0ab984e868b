using AppCore.ViewModels.Feedback;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Feedback
{
    /// <summary>
    /// First feedback step: what the feedback is about.
    /// </summary>
    public class FeedbackTargetView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Feedback_Target;

        private FeedbackTargetViewModel ViewModel => (FeedbackTargetViewModel) base.ViewModel;
    }
}
