using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Views;
using AppCore.Services;
using AppCoreUI.DroidResources;
using AppCore.ViewModels;
using AppCore.ViewModels.Feedback;
using AppCore.ViewModels.Generic;
using AppCore.ViewModels.User;
using AppCore.ViewModels.Vendor;
using MvvmCross;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Droid
{
    /// <summary>Feedback, the legal pages and licences, the version label, and the menu link.</summary>
    [Collection("Mvx")]
    public class InfoJobsTests
    {
        /// <summary>
        /// Feedback as a guest, through the views' buttons and fields: about service, an issue, on the
        /// location picked near the device; each missing field is asked for in turn.
        /// </summary>
        [Fact]
        public void GuestFeedbackOnAPickedLocationReachesTheServer()
        {
            var app = RunningApp.Start(deviceLocation: "40.7128,-74.0060");
            RunningApp.Click(app.Shows<MainMenuViewModel>(), "Feedback");

            RunningApp.Click(app.Shows<FeedbackTargetViewModel>(), "Service");
            RunningApp.Click(app.Shows<FeedbackCategoryViewModel>(), "Issue");
            RunningApp.Click(app.Shows<FeedbackContextViewModel>(), "About a location");
            RunningApp.Click(app.Shows<GetLocationResultViewModel>(), "Mellania Downtown");

            var form = app.Shows<GuestFeedbackSubmissionViewModel>();
            foreach (var (field, text, asked) in new[] { ("Name", "Ann Lee", "Please enter your name."),
                ("Email", "ann@example.test", "Please enter your email address."), ("Your feedback", "The fries were cold.", "Please enter your feedback.") })
            {
                RunningApp.Click(form, "Submit");
                Assert.Equal(asked, RunningApp.Answer().Message);
                RunningApp.Type(form, field, text);
            }
            RunningApp.Click(form, "Submit");

            RunningApp.Labelled(app.Shows<FeedbackSubmittedViewModel>(), "Thank you for your feedback.");
            var sent = SentFeedback();
            Assert.Equal(new[] { "service", "issue", "1", "Ann Lee", "ann@example.test", "The fries were cold." },
                new[] { "target", "category", "vendorid", "name", "emailaddress", "feedback" }.Select(key => (string) sent[key]));
        }

        /// <summary>A signed-in user's general feedback goes through the user form, tied to the account's token.</summary>
        [Fact]
        public void SignedInUsersGeneralFeedbackCarriesTheirToken()
        {
            var app = RunningApp.Start();
            Mvx.IoCProvider.Resolve<IUserService>().CreateAccount("Ann", "Lee", $"ann{Guid.NewGuid():N}@example.test", "secret1").Wait();
            RunningApp.Click(app.Shows<MainMenuViewModel>(), "Feedback");
            RunningApp.Click(app.Shows<FeedbackTargetViewModel>(), "App");
            RunningApp.Click(app.Shows<FeedbackCategoryViewModel>(), "Compliment");
            RunningApp.Click(app.Shows<FeedbackContextViewModel>(), "General feedback");

            var form = app.Shows<UserFeedbackSubmissionViewModel>();
            RunningApp.Type(form, "Your feedback", "Quick and easy.");
            RunningApp.Click(form, "Submit");

            RunningApp.Labelled(app.Shows<FeedbackSubmittedViewModel>(), "Thank you for your kind words. We will pass them on.");
            var sent = SentFeedback();
            Assert.Equal(new[] { "app", "compliment", null, null, form.CurrentUser.AuthToken, "Quick and easy." },
                new[] { "target", "category", "vendorid", "name", "authtoken", "feedback" }.Select(key => (string) sent[key]));
        }

        /// <summary>
        /// The web pages open in the app's web view, which loads nothing from the web; the
        /// licences, from the menu or from sign-in, show the shipped text.
        /// </summary>
        [Fact]
        public void PrivacyAndAgreementsOpenInTheWebView()
        {
            var app = RunningApp.Start();
            var menu = app.Shows<MainMenuViewModel>();
            RunningApp.Click(menu, "Privacy & Agreements");
            var pages = app.Shows<SubMenuViewModel>();
            var rows = new[] { "User Agreement", "Privacy Policy", "Online Tracking Opt Out Guide", "Open Source Licenses" };
            RunningApp.Until(() => RunningApp.Texts(RunningApp.ViewOf(pages)).SequenceEqual(rows));

            RunningApp.Click(pages, "User Agreement");
            Assert.Null(PageText(app, "https://ordering.example/user-agreement?restrictedFlow=true"));

            RunningApp.Back();
            RunningApp.Click(app.Shows<SubMenuViewModel>(), "Open Source Licenses");
            Assert.Equal(Asset("LicenseInfo.txt"), PageText(app, "file:///android_asset/LicenseInfo.txt"));

            // Home loads the brand, with its sign-in providers, in the background.
            RunningApp.Until(() => Mvx.IoCProvider.Resolve<ILoginProviderService>().GetProviders().Any());
            RunningApp.Click(menu, "Sign In");
            RunningApp.Click(app.Shows<LoginViewModel>(), "Licenses");
            Assert.Equal(Asset("Licenses.html"), PageText(app, "file:///android_asset/Licenses.html"));
        }

        /// <summary>A tap at the foot of the main menu shows the version label and environment, another hides it.</summary>
        [Fact]
        public void MainMenuTogglesTheVersionLabel()
        {
            var app = RunningApp.Start();
            var menu = (ViewGroup) RunningApp.ViewOf(app.Shows<MainMenuViewModel>());
            var foot = menu.GetChildAt(menu.ChildCount - 1);
            const string version = "v67 #5a90fe1d4\nLive";
            Assert.DoesNotContain(version, RunningApp.Texts(menu));

            RunningApp.Click(foot);
            Assert.Contains(version, RunningApp.Texts(menu));
            RunningApp.Click(foot);
            Assert.DoesNotContain(version, RunningApp.Texts(menu));
        }

        /// <summary>
        /// ralmevel://menu/&lt;slug&gt;, sent as the OS sends a link, opens that location's menu in the running app;
        /// opened again, it keeps the basket begun at that location.
        /// </summary>
        [Fact]
        public void MenuLinkOpensThatLocationsMenu()
        {
            var app = RunningApp.Start();
            Application.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("ralmevel://menu/riverside")));

            var menu = app.Shows<VendorMenuViewModel>(vm => !vm.IsLoading);
            var toolbar = ActivityStack.Top.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.Toolbar);
            RunningApp.Until(() => RunningApp.Texts(toolbar).Contains("Mellania Riverside"));

            RunningApp.Click(menu, "Sides");
            RunningApp.Click(app.Shows<CategoryViewModel>(vm => !vm.IsLoading), "Fries");
            RunningApp.Click(app.Shows<ProductViewModel>(vm => !vm.IsLoading), "Add to order");
            RunningApp.Until(() => menu.CurrentBasket?.Products.Count == 1);

            Application.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("ralmevel://menu/riverside")));
            Assert.Equal(1, app.Shows<VendorMenuViewModel>(vm => vm != menu && !vm.IsLoading).CurrentBasket?.Products.Count);
        }

        private static JObject SentFeedback() =>
            (JObject) JArray.Parse(new HttpClient().GetStringAsync(RunningApp.ApiUrl + "/feedback").GetAwaiter().GetResult()).Last;

        /// <summary>Waits for the web view to show the page, and returns its shipped text.</summary>
        private static string PageText(RunningApp app, string url) =>
            RunningApp.ViewsOn<Android.Webkit.WebView>(app.Shows<WebViewModel>(page => RunningApp.ViewsOn<Android.Webkit.WebView>(page).Single().Url == url)).Single().PageText;

        private static string Asset(string name) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", name));
    }
}
