using System;
using System.Linq;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Support.V7.App;
using Android.Widget;
using AppCoreUI.Droid.Views;
using AppCoreUI.DroidResources;
using AppCore.ViewModels;
using AppCore.ViewModels.Generic;
using AppCore.ViewModels.User;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Services;
using MibeRex;
using MibeRex.Entities;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Xunit;

namespace Tests.Droid
{
    [Collection("Mvx")]
    public class AccountJobsTests
    {
        private static OloClient Client() => new OloClient(RunningApp.ApiUrl, "tests", "1.0", "device-1");

        private static string NewAccount(string password = "secret-12")
        {
            var email = Guid.NewGuid().ToString("N") + "@example.com";
            Client().CreateUserAsync("Ada", "Lovelace", email, password).GetAwaiter().GetResult();
            return email;
        }

        private static MainMenuViewModel OpenMainMenuItem(RunningApp app, string text)
        {
            // Home loads the brand, with its sign-in providers, in the background.
            RunningApp.Until(() => Mvx.IoCProvider.Resolve<ILoginProviderService>().GetProviders().Any());
            var mainMenu = app.Shows<MainMenuViewModel>();
            RunningApp.Click(mainMenu, text);
            return mainMenu;
        }

        /// <summary>The main menu's first row: the signed-in user's name, or "Sign In".</summary>
        private static string FirstRow(MainMenuViewModel mainMenu) => RunningApp.Texts(RunningApp.ViewOf(mainMenu)).FirstOrDefault();

        private static void SignIn(RunningApp app, string email, string password)
        {
            var login = app.Shows<LoginViewModel>();
            RunningApp.Type(login, Resource.Id.Email, email);
            RunningApp.Type(login, Resource.Id.Password, password);
            RunningApp.Click(login, "Sign In");
        }

        /// <summary>Taps the labelled view and returns the message of the dialog it shows.</summary>
        private static string Says(object viewModel, string label)
        {
            RunningApp.Click(viewModel, label);
            return RunningApp.Answer().Message;
        }

        /// <summary>
        /// Main menu "Sign In" opens the e-mail sign-in; a bad e-mail, an empty password and a
        /// wrong password show their messages; the right one signs in, the main menu shows the
        /// user's name, and a second start finds the user still signed in.
        /// </summary>
        [Fact]
        public void SignInWithEmailAndPassword()
        {
            var email = NewAccount();
            var app = RunningApp.Start();
            var mainMenu = OpenMainMenuItem(app, "Sign In");
            var login = app.Shows<LoginViewModel>();

            RunningApp.Type(login, Resource.Id.Email, "ada.example.com");
            Assert.Equal("Please enter a valid email address.", Says(login, "Sign In"));
            RunningApp.Type(login, Resource.Id.Email, email);
            Assert.Equal("Please enter your password.", Says(login, "Sign In"));
            RunningApp.Type(login, Resource.Id.Password, "secret-13");
            Assert.Equal("The email address or password is not correct.", Says(login, "Sign In"));
            RunningApp.Type(login, Resource.Id.Password, "secret-12");
            RunningApp.Click(login, "Sign In");

            RunningApp.Until(() => FirstRow(mainMenu) == "Ada Lovelace");
            app = RunningApp.Start(keepData: true);
            Assert.Equal("Ada Lovelace", FirstRow(app.Shows<MainMenuViewModel>()));
        }

        /// <summary>
        /// Sign-in with a brand whose sign-in is an outside provider's: "Sign In" opens the external
        /// sign-in, which hands the provider's page to the browser; the page's return link, given
        /// to the app as Android gives it, signs the provider's user in.
        /// </summary>
        [Fact]
        public void SignInWithAnExternalProvider()
        {
            var brand = RunningApp.ApiStore.Brand();
            var providers = brand.LoginProviders;
            lock (RunningApp.ApiStore)
                brand.LoginProviders = new[] { new LoginProvider { Name = "Rewards", Provider = "rewards", Type = "external" } };
            try
            {
                var app = RunningApp.Start();
                var seen = ActivityStack.ExternalIntents.Count;
                var mainMenu = OpenMainMenuItem(app, "Sign In");
                app.Shows<ExternalLoginViewModel>();

                // The browser opens the provider's page, which signs in and sends it to the app's link.
                var page = RunningApp.ExternalIntent(seen);
                var answer = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }).GetAsync(page).GetAwaiter().GetResult();
                var link = answer.Headers.Location.ToString();
                Assert.StartsWith("ralmevel://externalauth/rewards?authtoken=", link);
                Application.Context.StartActivity(new Intent(Application.Context, typeof(AppContainerView)).SetAction(Intent.ActionView).SetData(Android.Net.Uri.Parse(link)));

                RunningApp.Until(() => FirstRow(mainMenu) == "Sam Rivera");
            }
            finally
            {
                lock (RunningApp.ApiStore)
                    brand.LoginProviders = providers;
            }
        }

        /// <summary>
        /// Sign-in's "Create account" opens the account form; with no location chosen it
        /// offers Canada and the United States, and the opt-in follows the country picked until
        /// the user taps it; an invalid e-mail, a short password and passwords that don't match
        /// show their messages; then the server makes the account and the app signs it in.
        /// </summary>
        [Fact]
        public void CreateAnAccount()
        {
            var app = RunningApp.Start();
            var mainMenu = OpenMainMenuItem(app, "Sign In");
            RunningApp.Click(app.Shows<LoginViewModel>(), "Create account");
            var form = app.Shows<CreateAccountViewModel>();
            var optIn = RunningApp.ViewsOn<CheckBox>(form).Single();

            RunningApp.Click(form, "United States");
            Assert.Equal(new[] { "Canada", "United States" }, RunningApp.Answer(item: 0).Items);
            RunningApp.Labelled(form, "Canada");
            RunningApp.Until(() => !optIn.Checked);
            RunningApp.Click(form, "Send me rewards and deals");
            Assert.True(optIn.Checked);

            var email = Guid.NewGuid().ToString("N") + "@example.com";
            RunningApp.Type(form, "First name", "Grace");
            RunningApp.Type(form, "Last name", "Hopper");
            RunningApp.Type(form, "Email", "grace");
            RunningApp.Type(form, "Password", "cobol-59");
            RunningApp.Type(form, "Confirm password", "cobol-59");
            Assert.Equal("Please enter a valid email address.", Says(form, "Create account"));
            RunningApp.Type(form, "Email", email);
            RunningApp.Type(form, "Password", "cobol");
            RunningApp.Type(form, "Confirm password", "cobol");
            Assert.Equal("Please enter a password of at least 7 characters.", Says(form, "Create account"));
            RunningApp.Type(form, "Password", "cobol-59");
            RunningApp.Type(form, "Confirm password", "cobol-60");
            Assert.Equal("The passwords do not match.", Says(form, "Create account"));
            RunningApp.Type(form, "Confirm password", "cobol-59");
            RunningApp.Click(form, "Create account");

            RunningApp.Until(() => FirstRow(mainMenu) == "Grace Hopper");
            // The form closes once the app has saved the opt-in.
            RunningApp.Until(() => RunningApp.Fragments().All(fragment => fragment.ViewModel != form));
            Assert.True(Client().GetContactOptionsAsync(mainMenu.CurrentUser.AuthToken).GetAwaiter().GetResult().OptIn);
        }

        /// <summary>
        /// An account for a guest order: the guest's "Your recent orders" opens the order, whose create
        /// account button asks for a password; OK stays disabled while the password is too short,
        /// and a valid one has the server turn the order's guest into an account.
        /// </summary>
        [Fact]
        public void TurnAGuestOrderIntoAnAccount()
        {
            var client = Client();
            var basket = client.CreateBasketAsync(1, null, OrderMode.OrderAhead).GetAwaiter().GetResult();
            basket = client.AddProductBatchAsync(basket.Id, 102, 1, null, null, null, null).GetAwaiter().GetResult().Basket;
            var order = client.BuildOrderSubmission(basket.Id).ForGuest("Alan", "Turing", Guid.NewGuid().ToString("N") + "@example.com", "5550123", null)
                .PayInStore(basket.Total, 0).SubmitAsync().GetAwaiter().GetResult();
            var app = RunningApp.Start();
            // As the app keeps a guest's order once it is placed.
            Mvx.IoCProvider.Resolve<IKeyValueStore>().UpdateMostRecentOrder(order, Mvx.IoCProvider.Resolve<IMvxMessenger>());

            RunningApp.Click(app.Home, "Your recent orders");
            var details = app.Shows<OrderDetailsViewModel>();
            RunningApp.Click(details, "Create account");
            RunningApp.Until(() => AlertDialog.Latest?.IsShowing == true && AlertDialog.Latest.Title == "Create account");
            var prompt = AlertDialog.Latest;
            // The field asks for a password and hides what is typed.
            var field = (EditText) prompt.View;
            Assert.Equal(("Password", Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword), (field.Hint, field.InputType));
            field.Text = "enigma";
            Assert.False(prompt.GetButton((int) DialogButtonType.Positive).Enabled);
            RunningApp.Answer(text: "enigma-1");

            var mainMenu = app.Shows<MainMenuViewModel>();
            RunningApp.Until(() => FirstRow(mainMenu) == "Alan Turing");
            Assert.Contains(client.ListRecentOrdersAsync(mainMenu.CurrentUser.AuthToken).GetAwaiter().GetResult(), o => o.Id == order.Id);
        }

        /// <summary>
        /// Sign-in's "Forgot Password" asks for an e-mail; an invalid one shows its message,
        /// a valid one goes to the server, which starts the reset, and the screen closes.
        /// </summary>
        [Fact]
        public void ResetAForgottenPassword()
        {
            var app = RunningApp.Start();
            OpenMainMenuItem(app, "Sign In");
            RunningApp.Click(app.Shows<LoginViewModel>(), "Forgot Password");
            var forgot = app.Shows<ForgotPasswordViewModel>();
            RunningApp.Labelled(forgot, "Enter your email address and we will send you a link to reset your password.");

            RunningApp.Type(forgot, Resource.Id.Email, "ada");
            Assert.Equal("Please enter a valid email address.", Says(forgot, "Submit"));
            RunningApp.Type(forgot, Resource.Id.Email, "ada@example.com");
            RunningApp.Click(forgot, "Submit");

            RunningApp.Until(() => RunningApp.Fragments().All(fragment => fragment.ViewModel != forgot));
            lock (RunningApp.ApiStore)
                Assert.Contains(RunningApp.ApiStore.Notices, notice => (string) notice["forgotpassword"] == "ada@example.com");
        }

        /// <summary>
        /// The signed-in user's menu, under the user's name: the name and e-mail change (a
        /// blank name is refused), the contact options are saved, the licences open, the password
        /// changes (short, unmatched and wrong ones are refused) and asks for a new sign-in, and
        /// signing out leaves a guest.
        /// </summary>
        [Fact]
        public void ManageTheProfileAndSignOut()
        {
            var email = NewAccount();
            var app = RunningApp.Start();
            var mainMenu = OpenMainMenuItem(app, "Sign In");
            SignIn(app, email, "secret-12");
            RunningApp.Until(() => FirstRow(mainMenu) == "Ada Lovelace");
            RunningApp.Click(mainMenu, "Ada Lovelace");
            var userMenu = app.Shows<UserMenuViewModel>();

            RunningApp.Click(userMenu, "Ada Lovelace");
            var info = app.Shows<UpdateUserInfoViewModel>();
            RunningApp.Until(() => RunningApp.Texts(RunningApp.ViewOf(info)).Contains(email));
            RunningApp.Type(info, Resource.Id.LastName, " ");
            Assert.Equal("Please enter your last name.", Says(info, "Submit"));
            RunningApp.Type(info, Resource.Id.LastName, "King");
            RunningApp.Type(info, Resource.Id.Email, "ada.king@example.com");
            Assert.Equal("Your information was saved.", Says(info, "Submit"));
            RunningApp.Labelled(userMenu, "Ada King");

            RunningApp.Click(userMenu, "Contact preferences");
            var options = app.Shows<UpdateContactOptionsViewModel>();
            var receipts = (Switch) RunningApp.Labelled(options, "Email me my receipts");
            RunningApp.Until(() => receipts.Checked);
            RunningApp.Click(receipts);
            RunningApp.Click(options, "Send me rewards and deals");
            Assert.Equal("Your preferences were saved.", Says(options, "Submit"));
            var saved = Client().GetContactOptionsAsync(mainMenu.CurrentUser.AuthToken).GetAwaiter().GetResult();
            Assert.True(saved.OptIn && !saved.EmailReceipts);

            RunningApp.Click(userMenu, "Open Source Licenses");
            var licences = RunningApp.ViewsOn<Android.Webkit.WebView>(app.Shows<WebViewModel>()).Single();
            RunningApp.Until(() => licences.Url == "file:///android_asset/Licenses.html");
            RunningApp.Back();

            RunningApp.Click(app.Shows<UserMenuViewModel>(), "Change Password");
            var password = app.Shows<UpdatePasswordViewModel>();
            RunningApp.Type(password, Resource.Id.Password, "secret-12");
            RunningApp.Type(password, Resource.Id.NewPassword, "short");
            Assert.Equal("The new password is too short.", Says(password, "Submit"));
            RunningApp.Type(password, Resource.Id.NewPassword, "secret-34");
            RunningApp.Type(password, Resource.Id.ConfirmNewPassword, "secret-43");
            Assert.Equal("The passwords do not match.", Says(password, "Submit"));
            RunningApp.Type(password, Resource.Id.ConfirmNewPassword, "secret-34");
            RunningApp.Type(password, Resource.Id.Password, "secret-21");
            Assert.Equal("The current password is not correct.", Says(password, "Submit"));
            RunningApp.Type(password, Resource.Id.Password, "secret-12");
            Assert.Equal("Your password was changed.", Says(password, "Submit"));
            SignIn(app, "ada.king@example.com", "secret-34");
            RunningApp.Until(() => FirstRow(mainMenu) == "Ada King");

            RunningApp.Click(mainMenu, "Ada King");
            RunningApp.Click(app.Shows<UserMenuViewModel>(), "Sign out");
            RunningApp.Until(() => FirstRow(mainMenu) == "Sign In");
        }
    }
}
