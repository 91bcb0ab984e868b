using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AppCore.Services;
using AppCore.ViewModels;
using AppCore.ViewModels.Feedback;
using AppCore.ViewModels.Generic;
using AppCore.ViewModels.Vendor;
using MvvmCross;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Droid
{
    /// <summary>J25 feedback, J26 the legal pages and licences, J27 the version label, and the menu link.</summary>
    [Collection("Mvx")]
    public class InfoJobsTests
    {
        /// <summary>
        /// J25 as a guest, through the views' buttons and fields: about service, an issue, on the
        /// location picked near the device; each missing field is asked for in turn.
        /// </summary>
        [Fact]
        public void GuestFeedbackOnAPickedLocationReachesTheServer()
        {
            var app = RunningApp.Start(deviceLocation: "40.7128,-74.0060");
            var menu = app.Shows<MainMenuViewModel>();
            RunningApp.Tap(menu.MenuItemSelectedCommand, menu.MenuItems.Single(item => item.Text == "Feedback"));

            Click(app.Shows<FeedbackTargetViewModel>(), 1);
            Click(app.Shows<FeedbackCategoryViewModel>(), 1);
            Click(app.Shows<FeedbackContextViewModel>(), 1);
            var picker = app.Shows<GetLocationResultViewModel>(p => p.Restaurants?.Any() == true);
            RunningApp.Tap(picker.SelectRestaurantCommand, picker.Restaurants.First());

            var form = app.Shows<GuestFeedbackSubmissionViewModel>();
            var fields = Views<EditText>(ViewOf(form)).ToList();
            foreach (var (field, text, asked) in new[] { (0, "Ann Lee", "Please enter your name."),
                (1, "ann@example.test", "Please enter your email address."), (2, "The fries were cold.", "Please enter your feedback.") })
            {
                Click(form, 0);
                Assert.Equal(asked, RunningApp.Answer().Message);
                fields[field].Text = text;
            }
            Click(form, 0);

            Assert.Equal("Thank you for your feedback.", Views<TextView>(ViewOf(app.Shows<FeedbackSubmittedViewModel>())).Single().Text);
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
            var menu = app.Shows<MainMenuViewModel>();
            RunningApp.Tap(menu.MenuItemSelectedCommand, menu.MenuItems.Single(item => item.Text == "Feedback"));
            RunningApp.Tap(app.Shows<FeedbackTargetViewModel>().SelectTargetCommand, "app");
            RunningApp.Tap(app.Shows<FeedbackCategoryViewModel>().SelectCategoryCommand, "compliment");
            RunningApp.Tap(app.Shows<FeedbackContextViewModel>().GeneralFeedbackCommand);

            var form = app.Shows<UserFeedbackSubmissionViewModel>();
            Views<EditText>(ViewOf(form)).Single().Text = "Quick and easy.";
            Click(form, 0);

            Assert.Equal("Thank you for your kind words. We will pass them on.", Views<TextView>(ViewOf(app.Shows<FeedbackSubmittedViewModel>())).Single().Text);
            var sent = SentFeedback();
            Assert.Equal(new[] { "app", "compliment", null, null, form.CurrentUser.AuthToken, "Quick and easy." },
                new[] { "target", "category", "vendorid", "name", "authtoken", "feedback" }.Select(key => (string) sent[key]));
        }

        /// <summary>J26: the web pages open in the app's web view, which loads nothing from the web; the licences show the shipped text.</summary>
        [Fact]
        public void PrivacyAndAgreementsOpenInTheWebView()
        {
            var app = RunningApp.Start();
            var menu = app.Shows<MainMenuViewModel>();
            RunningApp.Tap(menu.MenuItemSelectedCommand, menu.MenuItems.Single(item => item.Text == "Privacy & Agreements"));
            var pages = app.Shows<SubMenuViewModel>();
            Assert.Equal(new[] { "User Agreement", "Privacy Policy", "Online Tracking Opt Out Guide", "Open Source Licenses" }, pages.MenuItems.Select(item => item.Text));

            RunningApp.Tap(pages.MenuItemSelectedCommand, pages.MenuItems[0]);
            var web = Views<Android.Webkit.WebView>(ViewOf(app.Shows<WebViewModel>(page => page.Title == "User Agreement"))).Single();
            Assert.Equal(("https://ordering.example/user-agreement?restrictedFlow=true", null), (web.Url, web.PageText));

            ActivityStack.Top.OnBackPressed();
            RunningApp.Tap(app.Shows<SubMenuViewModel>().MenuItemSelectedCommand, pages.MenuItems[3]);
            web = Views<Android.Webkit.WebView>(ViewOf(app.Shows<WebViewModel>(page => page.Title == "Open Source Licenses"))).Single();
            Assert.Equal(("file:///android_asset/LicenseInfo.txt", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "LicenseInfo.txt"))), (web.Url, web.PageText));
        }

        /// <summary>J27: a tap at the foot of the main menu shows the version label and environment, another hides it.</summary>
        [Fact]
        public void MainMenuTogglesTheVersionLabel()
        {
            var app = RunningApp.Start();
            var menu = (ViewGroup) ViewOf(app.Shows<MainMenuViewModel>());
            var foot = (ViewGroup) menu.GetChildAt(menu.ChildCount - 1);
            var label = (TextView) foot.GetChildAt(0);
            Assert.Equal(ViewStates.Gone, label.Visibility);

            foot.PerformClick();
            Assert.Equal((ViewStates.Visible, "v67 #5a90fe1d4\nLive"), (label.Visibility, label.Text));
            foot.PerformClick();
            Assert.Equal(ViewStates.Gone, label.Visibility);
        }

        /// <summary>ralmevel://menu/&lt;slug&gt;, sent as the OS sends a link, opens that location's menu in the running app.</summary>
        [Fact]
        public void MenuLinkOpensThatLocationsMenu()
        {
            var app = RunningApp.Start();
            Application.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("ralmevel://menu/riverside")));

            var vendorMenu = app.Shows<VendorMenuViewModel>(vm => vm.Restaurant != null);
            Assert.Equal("Mellania Riverside", vendorMenu.Restaurant.Name);
        }

        private static JObject SentFeedback() =>
            (JObject) JArray.Parse(new HttpClient().GetStringAsync(RunningApp.ApiUrl + "/feedback").GetAwaiter().GetResult()).Last;

        private static View ViewOf(object viewModel) => RunningApp.Fragments().Last(fragment => fragment.ViewModel == viewModel).View;

        private static void Click(object viewModel, int button) => Assert.True(Views<Button>(ViewOf(viewModel)).ElementAt(button).PerformClick());

        private static IEnumerable<T> Views<T>(View view) where T : View =>
            (view is T match ? new[] { match } : new T[0]).Concat(view is ViewGroup group
                ? Enumerable.Range(0, group.ChildCount).SelectMany(i => Views<T>(group.GetChildAt(i))) : new T[0]);
    }
}
