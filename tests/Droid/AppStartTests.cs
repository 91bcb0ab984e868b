using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AppCore.ViewModels;
using AppCoreUI.Droid.Views;
using AppCoreUI.DroidResources;
using MellaniaApi;
using WhiteLabelApp;
using Xunit;

namespace Tests.Droid
{
    [Collection("Mvx")]
    public class AppStartTests
    {
        /// <summary>
        /// The launcher runs the setup and the app start; the home screen comes up as HomeView
        /// with its HomeViewModel inside AppContainerView.
        /// </summary>
        [Fact]
        public async Task SplashScreenShowsHomeInTheAppContainer()
        {
            var server = Server.Start();
            try
            {
                Environment.SetEnvironmentVariable("MELLANIA_API_URL", server.Urls.First());
                var app = new OloApp(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                app.OnCreate();
                app.StartActivity(new Intent(app, typeof(SplashScreenView)));

                var clock = Stopwatch.StartNew();
                HomeView home = null;
                while ((home?.ViewModel as HomeViewModel)?.MenuItems?.Any() != true && clock.Elapsed < TimeSpan.FromSeconds(20))
                {
                    await Task.Delay(50);
                    home = (ActivityStack.Top as AppContainerView)?.SupportFragmentManager.FindFragmentById(Resource.Id.ContentFrame) as HomeView;
                }

                Assert.NotNull(home);
                Assert.IsType<HomeViewModel>(home.ViewModel);
                Assert.True(home.IsResumed);
                // The title is bound to the current user through the WelcomeText converter and the
                // app's texts ("Welcome, {0}" with "Guest" for a guest).
                Assert.Equal("Welcome, Guest", home.Title);
                // A guest with no orders and no location sees only the start of a new order.
                Assert.Equal(new[] { "Start new order" }, ((HomeViewModel) home.ViewModel).MenuItems.Select(item => item.Text));
            }
            finally
            {
                await server.StopAsync();
            }
        }
    }
}
