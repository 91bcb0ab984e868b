/*
 * Adapts the Android animator listener interface to four optional delegate properties. Each
 * callback ignores the Animator argument and invokes its matching delegate only when one is
 * assigned. ScaleFade uses it to toggle hardware rendering around its alpha animation.
 */
using Android.Animation;
using Android.Runtime;
using Object = Java.Lang.Object;

namespace AppCoreUI.Droid.Animations
{
    public class OloAnimatorListener : Object, Animator.IAnimatorListener
    {
        public System.Action AnimationCancel { get; set; }
        public System.Action AnimationEnd { get; set; }
        public System.Action AnimationRepeat { get; set; }
        public System.Action AnimationStart { get; set; }

        public void OnAnimationCancel(Animator animation)
        {
            AnimationCancel?.Invoke();
        }

        public void OnAnimationEnd(Animator animation)
        {
            AnimationEnd?.Invoke();
        }

        public void OnAnimationRepeat(Animator animation)
        {
            AnimationRepeat?.Invoke();
        }

        public void OnAnimationStart(Animator animation)
        {
            AnimationStart?.Invoke();
        }
    }
}
