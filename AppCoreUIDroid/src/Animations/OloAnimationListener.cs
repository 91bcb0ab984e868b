/*
 * Adapts Android's view-animation listener interface to three optional delegates, so callers react
 * to start, repeat and end by assigning lambdas; a callback whose delegate is unset does nothing.
 */
using Android.Runtime;
using Android.Views.Animations;
using Object = Java.Lang.Object;

namespace AppCoreUI.Droid.Animations
{
    public class OloAnimationListener : Object, Animation.IAnimationListener
    {
        public System.Action AnimationEnd { get; set; }
        public System.Action AnimationRepeat { get; set; }
        public System.Action AnimationStart { get; set; }

        public void OnAnimationEnd(Animation animation)
        {
            AnimationEnd?.Invoke();
        }

        public void OnAnimationRepeat(Animation animation)
        {
            AnimationRepeat?.Invoke();
        }

        public void OnAnimationStart(Animation animation)
        {
            AnimationStart?.Invoke();
        }
    }
}
