/*
 * Launcher activity that shows the MvvmCross splash screen while Setup and App initialise;
 * NoHistory keeps it out of the back stack.
 */
using Android.App;
using MvvmCross.Droid.Support.V7.AppCompat; using MvvmCross;
using WhiteLabelApp;
using AppCore;

namespace AppCoreUI.Droid.Views
{
    [Activity(
      Label="@string/AppName"
      , MainLauncher = true
      , Icon="@mipmap/icon"
      , NoHistory = true
    )]
    public class SplashScreenView : MvxSplashScreenAppCompatActivity<Setup, App>
    {
		public SplashScreenView() : base(0)
		{
		}
	}
}
