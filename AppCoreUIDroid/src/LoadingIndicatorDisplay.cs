/*
 * Shows and hides a single loading dialog fragment on the current activity, skipping the splash
 * screen and any activity that isn't an MvvmCross AppCompat activity. Both calls queue their work
 * on the main thread, where the fragment is fetched through a weak reference or made again.
 */
using System;
using Android.Support.V4.App;
using AppCore;
using AppCoreUI.Droid.Dialogs;
using AppCoreUI.Droid.Views;
using AppCoreUI.DroidResources;
using MvvmCross;
using MvvmCross.Droid.Support.V7.AppCompat;
using Plugin.CurrentActivity;
using Xamarin.Essentials;

namespace AppCoreUI.Droid
{
    public class LoadingIndicatorDisplay : ILoadingIndicatorDisplay
    {
        private const string LoadingIndicatorDialogTag = "LoadingIndicatorDialog";
        private readonly object _lockObject = new object();
        private WeakReference<LoadingIndicatorFragment> _fragmentRef;

        private MvxAppCompatActivity Activity => CrossCurrentActivity.Current.Activity as MvxAppCompatActivity is { } activity && activity.GetType() != typeof(SplashScreenView) ? activity : null;

        public void ShowIndicator(string message)
        {
            if (Activity == null)
                return;

            // A finishing activity can't host a new dialog, so any dialog already shown is
            // dismissed instead.
            if (Activity.IsFinishing)
            {
                HideIndicator();

                return;
            }

            lock (_lockObject)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var fragment = GetDialog();
                    fragment.Label = message;
                    // A fragment without a fragment manager isn't attached yet; an attached one
                    // only has its label updated.
                    if (fragment.FragmentManager == null)
                        fragment.Show(Activity.SupportFragmentManager, LoadingIndicatorDialogTag);
                });
            }
        }

        public void HideIndicator()
        {
            lock (_lockObject)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var fragment = GetDialog();

                    if (fragment != null && fragment.FragmentManager != null)
                        fragment.Dismiss();
                });
            }
        }

        private LoadingIndicatorFragment GetDialog()
        {
            // Once the fragment has been collected, a fresh one is made; on hide that new fragment
            // has no manager, so nothing is dismissed.
            if (_fragmentRef == null || !_fragmentRef.TryGetTarget(out var fragment))
            {
                fragment = new LoadingIndicatorFragment();
                _fragmentRef = new WeakReference<LoadingIndicatorFragment>(fragment);
            }

            return fragment;
        }
    }
}
