using System.Linq;
using AppCore.ViewModels;
using Xunit;

namespace Tests.Droid
{
    [Collection("Mvx")]
    public class AppStartTests
    {
        /// <summary>
        /// The launcher runs the setup and the app start; the home screen comes up with its
        /// HomeViewModel, and the main menu beside it.
        /// </summary>
        [Fact]
        public void SplashScreenShowsHomeAndTheMainMenu()
        {
            var app = RunningApp.Start();

            var home = RunningApp.Fragments().First(fragment => fragment.ViewModel == app.Home);
            // The title is bound to the current user through the WelcomeText converter and the
            // app's texts ("Welcome, {0}" with "Guest" for a guest).
            Assert.Equal("Welcome, Guest", ((AppCoreUI.Droid.Views.HomeView) home).Title);
            // A guest with no orders and no location sees only the start of a new order.
            Assert.Equal(new[] { "Start new order" }, RunningApp.Texts(home.View));
            var mainMenu = app.Shows<MainMenuViewModel>();
            Assert.Equal(new[] { "Sign In", "Find Locations", "Feedback", "Privacy & Agreements" }, RunningApp.Texts(RunningApp.ViewOf(mainMenu)));
        }
    }
}
