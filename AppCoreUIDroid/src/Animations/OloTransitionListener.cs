/*
 * Bridges Android's transition listener interface to five optional delegates, one per lifecycle
 * callback: start, pause, resume, end and cancel. The Transition argument is dropped and unset
 * delegates are skipped, so callers subscribe only to the events they need. ScaleFade sets
 * TransitionEnd to restore a view's original scale and alpha.
 */
using Android.Runtime;
using Android.Transitions;
using Object = Java.Lang.Object;

namespace AppCoreUI.Droid.Animations
{
    public class OloTransitionListener : Object, Transition.ITransitionListener
    {
        public System.Action TransitionStart { get; set; }
        public System.Action TransitionPause { get; set; }
        public System.Action TransitionResume { get; set; }
        public System.Action TransitionEnd { get; set; }
        public System.Action TransitionCancel { get; set; }

        public void OnTransitionStart(Transition transition)
        {
            TransitionStart?.Invoke();
        }

        public void OnTransitionPause(Transition transition)
        {
            TransitionPause?.Invoke();
        }

        public void OnTransitionResume(Transition transition)
        {
            TransitionResume?.Invoke();
        }

        public void OnTransitionEnd(Transition transition)
        {
            TransitionEnd?.Invoke();
        }

        public void OnTransitionCancel(Transition transition)
        {
            TransitionCancel?.Invoke();
        }
    }
}
