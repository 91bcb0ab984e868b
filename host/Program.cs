// The one short example that plays the Android host's part: it creates the application, runs its
// OnCreate, launches the launcher activity and prints what is on screen. The API's address comes
// from MELLANIA_API_URL, as the app reads it.
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Android.App;
using Android.Content;
using AppCore.ViewModels;
using AppCoreUI.Droid.Views;
using AppCoreUI.DroidResources;
using MvvmCross.Droid.Support.V4;

namespace Host
{
    public static class Program
    {
        public static int Main()
        {
            // Returns once the API answers, or quietly after 100 failed tries 300 ms apart, so
            // startup then goes on whether or not the API is up.
            WaitForApi(Environment.GetEnvironmentVariable("MELLANIA_API_URL"));

            var app = new WhiteLabelApp.OloApp(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            app.OnCreate();
            app.StartActivity(new Intent(app, typeof(SplashScreenView)));

            var clock = Stopwatch.StartNew();
            HomeView home = null;
            // Polls every 100 ms for up to 30 s; the ?. chain compared with != true treats any
            // missing link as not ready, so the loop ends early only once the home menu has at
            // least one item.
            while (clock.Elapsed < TimeSpan.FromSeconds(30) && (home?.ViewModel as HomeViewModel)?.MenuItems?.Any() != true)
            {
                Thread.Sleep(100);
                // Null unless the top activity is an AppContainerView that holds a HomeView in
                // ContentFrame.
                home = (ActivityStack.Top as AppContainerView)?.SupportFragmentManager.FindFragmentById(Resource.Id.ContentFrame) as HomeView;
            }

            var activity = ActivityStack.Top;
            Console.WriteLine($"Activity:   {activity?.GetType().Name}");
            // After a timeout home may still be set with an empty menu; that case prints and
            // returns 0, so only a missing home screen gives exit code 1.
            if (home == null)
            {
                Console.WriteLine("The home screen did not come up.");
                return 1;
            }
            var viewModel = (HomeViewModel)home.ViewModel;
            Console.WriteLine($"Fragment:   {home.GetType().Name} \"{home.Title}\"");
            Console.WriteLine($"View model: {viewModel.GetType().Name}");
            Console.WriteLine("Home menu:  " + string.Join(" | ", viewModel.MenuItems.Select(item => item.Text)));
            var mainMenu = ((AppContainerView)activity).SupportFragmentManager.Fragments.OfType<MvxFragment>()
                .Select(fragment => fragment.ViewModel).OfType<MainMenuViewModel>().FirstOrDefault();
            Console.WriteLine("Main menu:  " + string.Join(" | ", mainMenu?.MenuItems?.Select(item => item.Text) ?? Enumerable.Empty<string>()));
            return 0;
        }

        /// <summary>The API server may still be starting when the host does.</summary>
        private static void WaitForApi(string url)
        {
            using (var client = new HttpClient())
                for (var tries = 0; tries < 100; tries++)
                {
                    // Wait wraps a send failure in AggregateException; any HTTP answer, whatever
                    // its status, ends the wait.
                    try { client.GetAsync(url).Wait(); return; }
                    catch (AggregateException) { Thread.Sleep(300); }
                }
        }
    }
}
