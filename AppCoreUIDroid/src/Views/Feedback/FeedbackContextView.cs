using AppCore.ViewModels.Feedback;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Feedback
{
    /// <summary>
    /// Third feedback step: general feedback, or feedback on a location picked from a list.
    /// </summary>
    public class FeedbackContextView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Feedback_Context;

        private FeedbackContextViewModel ViewModel => (FeedbackContextViewModel) base.ViewModel;
    }
}
