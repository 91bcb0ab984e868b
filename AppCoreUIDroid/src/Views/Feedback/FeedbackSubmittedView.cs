/*
 * Shows the last feedback screen. Its message is chosen by whether the view model marks the
 * feedback as a compliment.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AppCore.ViewModels.Feedback;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Feedback
{
    /// <summary>
    /// Last feedback step: thanks, worded for a compliment or for other feedback.
    /// </summary>
    public class FeedbackSubmittedView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Feedback_Submitted;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Set once, when the view is created, from the localized text for one of two keys.
            view.FindViewById<TextView>(Resource.Id.Message).Text = ViewModel.IsCompliment
                ? GetLanguage("FeedbackSubmitted_ComplimentMessage")
                : GetLanguage("FeedbackSubmitted_Message");
        }

        private FeedbackSubmittedViewModel ViewModel => (FeedbackSubmittedViewModel) base.ViewModel;
    }
}
