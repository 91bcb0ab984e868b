using AppCore.ViewModels.Feedback;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Feedback
{
    /// <summary>
    /// Second feedback step: the kind of feedback.
    /// </summary>
    public class FeedbackCategoryView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Feedback_Category;

        private FeedbackCategoryViewModel ViewModel => (FeedbackCategoryViewModel) base.ViewModel;
    }
}
