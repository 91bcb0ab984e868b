/*
 * Turns the support FragmentManager's created and destroyed callbacks into .NET events, passing
 * the fragment manager as sender and the fragment in FragmentEventArgs. Subscribers attach to
 * these events and register the instance with a fragment manager.
 */
using System;
using Android.OS;
using Android.Support.V4.App;

namespace AppCoreUI.Droid.Views
{
    public class OloFragmentLifecycleCallbacks : FragmentManager.FragmentLifecycleCallbacks
    {
        public event FragmentLifeCyclerEventHandler FragmentCreated;

        public event FragmentLifeCyclerEventHandler FragmentDestroyed;

        public override void OnFragmentCreated(FragmentManager fm, Fragment f, Bundle savedInstanceState)
        {
            base.OnFragmentCreated(fm, f, savedInstanceState);
            FragmentCreated?.Invoke(fm, new FragmentEventArgs(f, savedInstanceState));
        }

        public override void OnFragmentDestroyed(FragmentManager fm, Fragment f)
        {
            base.OnFragmentDestroyed(fm, f);
            // Destruction carries no saved state, so SavedState is null in these arguments.
            FragmentDestroyed?.Invoke(fm, new FragmentEventArgs(f));
        }

        public class FragmentEventArgs : EventArgs
        {
            public Fragment Fragment { get; }

            public Bundle SavedState { get; }

            public FragmentEventArgs(Fragment fragment, Bundle savedState = null)
            {
                Fragment = fragment;
                SavedState = savedState;
            }
        }
    }
}
