/*
 * Visibility binding that animates showing and hiding. Before the base binding changes the view's
 * visibility, it starts a delayed transition on the view's parent, inflated from a transition
 * resource that defaults to a fade.
 */
using Android.Transitions;
using Android.Views;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Binding
{
    [Preserve(AllMembers = true)]
    public class AnimatedViewVisibilityBinding : ViewVisibilityBinding
    {
        public const int DefaultAnimation = -1;

        private readonly int _transitionResource;
        public AnimatedViewVisibilityBinding(View view, bool collapsedIsGone = true, int transitionResource = DefaultAnimation) : base(view, collapsedIsGone)
        {
            // The -1 sentinel selects the Fade transition; any other value is used as a transition
            // resource id.
            _transitionResource = transitionResource == DefaultAnimation ? Resource.Transition.Fade : transitionResource;
        }

        protected override void SetValueImpl(object target, object value)
        {
            // Without a ViewGroup parent the visibility still changes, but without animation.
            if (View.Parent is ViewGroup viewParent)
            {
                var transition = TransitionInflater.From(viewParent.Context).InflateTransition(_transitionResource);
                transition.AddTarget(View);

                // Started before base.SetValueImpl so the transition captures the states before
                // and after the change; only this view is targeted.
                TransitionManager.BeginDelayedTransition(viewParent, transition);
            }

            base.SetValueImpl(target, value);
        }
    }
}
