using System;
using System.Linq;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Widget;
using AppCoreUI.Droid.Views;
using AppCoreUI.DroidResources;
using AppCore.ViewModels;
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
            RunningApp.Tap(mainMenu.MenuItemSelectedCommand, mainMenu.MenuItems.First(item => item.Text == text));
            return mainMenu;
        }

        private static MainMenuViewModel SignIn(RunningApp app, string email, string password = "secret-12")
        {
            var mainMenu = OpenMainMenuItem(app, "Sign In");
            var login = app.Shows<LoginViewModel>();
            login.Email = email;
            login.Password = password;
            RunningApp.Tap(login.LoginCommand);
            RunningApp.Until(() => mainMenu.CurrentUser != null);
            return mainMenu;
        }

        /// <summary>Runs a form's command and returns the message of the dialog it shows.</summary>
        private static string Message(System.Windows.Input.ICommand command)
        {
            RunningApp.Tap(command);
            return RunningApp.Answer().Message;
        }

        private static T[] Views<T>(Android.Views.View view) where T : Android.Views.View =>
            (view is T found ? new[] { found } : new T[0]).Concat(view is Android.Views.ViewGroup group
                ? Enumerable.Range(0, group.ChildCount).SelectMany(i => Views<T>(group.GetChildAt(i))) : new T[0]).ToArray();

        /// <summary>
        /// J18: main menu "Sign In" opens the e-mail sign-in; a bad e-mail, an empty password and a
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

            string SignInSays()
            {
                RunningApp.Click(login, "Sign In");
                return RunningApp.Answer().Message;
            }
            RunningApp.Type(login, Resource.Id.Email, "ada.example.com");
            Assert.Equal("Please enter a valid email address.", SignInSays());
            RunningApp.Type(login, Resource.Id.Email, email);
            Assert.Equal("Please enter your password.", SignInSays());
            RunningApp.Type(login, Resource.Id.Password, "secret-13");
            Assert.Equal("The email address or password is not correct.", SignInSays());
            RunningApp.Type(login, Resource.Id.Password, "secret-12");
            RunningApp.Click(login, "Sign In");

            RunningApp.Until(() => RunningApp.Texts(RunningApp.ViewOf(mainMenu)).First() == "Ada Lovelace");
            app = RunningApp.Start(keepData: true);
            Assert.Equal("Ada Lovelace", RunningApp.Texts(RunningApp.ViewOf(app.Shows<MainMenuViewModel>())).First());
        }

        /// <summary>
        /// J18 with a brand whose sign-in is an outside provider's: "Sign In" opens the external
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
                var mainMenu = OpenMainMenuItem(app, "Sign In");
                app.Shows<ExternalLoginViewModel>();

                // The browser opens the provider's page, which signs in and sends it to the app's link.
                var page = ActivityStack.ExternalIntents.Last().Data.ToString();
                var answer = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }).GetAsync(page).GetAwaiter().GetResult();
                var link = answer.Headers.Location.ToString();
                Assert.StartsWith("ralmevel://externalauth/rewards?authtoken=", link);
                Application.Context.StartActivity(new Intent(Application.Context, typeof(AppContainerView)).SetAction(Intent.ActionView).SetData(Android.Net.Uri.Parse(link)));

                RunningApp.Until(() => mainMenu.MenuItems.First().Text == "Sam Rivera");
            }
            finally
            {
                lock (RunningApp.ApiStore)
                    brand.LoginProviders = providers;
            }
        }

        /// <summary>
        /// J19: sign-in's "create account" opens the account form; typed into its fields, an
        /// invalid e-mail, a short password and passwords that don't match show their messages;
        /// then the server makes the account and the app signs it in.
        /// </summary>
        [Fact]
        public void CreateAnAccount()
        {
            var app = RunningApp.Start();
            var mainMenu = OpenMainMenuItem(app, "Sign In");
            RunningApp.Tap(app.Shows<LoginViewModel>().CreateAccountCommand);
            var form = app.Shows<CreateAccountViewModel>();
            var view = RunningApp.Fragments().Single(fragment => fragment.ViewModel == form).View;
            var fields = Views<EditText>(view);
            string Submit(params string[] typed)
            {
                for (var i = 0; i < typed.Length; i++)
                    fields[i].Text = typed[i];
                Views<Button>(view).Single(button => !(button is CheckBox)).PerformClick();
                return RunningApp.Answer().Message;
            }

            var email = Guid.NewGuid().ToString("N") + "@example.com";
            Assert.Equal("Please enter a valid email address.", Submit("Grace", "Hopper", "grace", "cobol-59", "cobol-59"));
            Assert.Equal("Please enter a password of at least 7 characters.", Submit("Grace", "Hopper", email, "cobol", "cobol"));
            Assert.Equal("The passwords do not match.", Submit("Grace", "Hopper", email, "cobol-59", "cobol-60"));
            fields[4].Text = "cobol-59";
            Views<Button>(view).Single(button => !(button is CheckBox)).PerformClick();

            RunningApp.Until(() => mainMenu.MenuItems.First().Text == "Grace Hopper");
            // The form's opt-in (on for a US restaurant or none) went to the new account's contact options.
            Assert.True(Client().GetContactOptionsAsync(mainMenu.CurrentUser.AuthToken).GetAwaiter().GetResult().OptIn);
        }

        /// <summary>
        /// J19 for a guest order: the guest's "Your recent orders" opens the order, whose "create
        /// account" asks for a password; the server turns the order's guest into an account.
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
            RunningApp.Until(() => app.Home.MenuItems.Any(item => item.Text == "Your recent orders"));

            RunningApp.Tap(app.Home.MenuItemSelectedCommand, app.Home.MenuItems.First(item => item.Text == "Your recent orders"));
            var details = app.Shows<OrderDetailsViewModel>();
            RunningApp.Begin(details.CreateAccountCommand);
            RunningApp.Answer(text: "enigma-1");

            RunningApp.Until(() => app.Shows<MainMenuViewModel>().MenuItems.First().Text == "Alan Turing");
            Assert.Contains(client.ListRecentOrdersAsync(details.CurrentUser.AuthToken).GetAwaiter().GetResult(), o => o.Id == order.Id);
        }

        /// <summary>
        /// J20: sign-in's "forgot password" takes an e-mail; an invalid one shows its message, a
        /// valid one goes to the server, which starts the reset, and the screen closes.
        /// </summary>
        [Fact]
        public void ResetAForgottenPassword()
        {
            var app = RunningApp.Start();
            OpenMainMenuItem(app, "Sign In");
            RunningApp.Tap(app.Shows<LoginViewModel>().ForgotPasswordCommand);
            var forgot = app.Shows<ForgotPasswordViewModel>();

            forgot.Email = "ada";
            Assert.Equal("Please enter a valid email address.", Message(forgot.ResetPasswordCommand));
            forgot.Email = "ada@example.com";
            RunningApp.Tap(forgot.ResetPasswordCommand);

            RunningApp.Until(() => RunningApp.Fragments().All(fragment => fragment.ViewModel != forgot));
            lock (RunningApp.ApiStore)
                Assert.Contains(RunningApp.ApiStore.Notices, notice => (string) notice["forgotpassword"] == "ada@example.com");
        }

        /// <summary>
        /// J21: the signed-in user's menu: the name and e-mail change (a blank name is refused),
        /// the contact options are saved, the password changes (short, unmatched and wrong ones are
        /// refused) and asks for a new sign-in, and signing out leaves a guest.
        /// </summary>
        [Fact]
        public void ManageTheProfileAndSignOut()
        {
            var email = NewAccount();
            var app = RunningApp.Start();
            var mainMenu = SignIn(app, email);
            RunningApp.Tap(mainMenu.MenuItemSelectedCommand, mainMenu.MenuItems.First());
            var userMenu = app.Shows<UserMenuViewModel>();

            RunningApp.Tap(userMenu.UpdateUserInfoCommand);
            var info = app.Shows<UpdateUserInfoViewModel>(vm => vm.EmailAddress == email);
            info.LastName = " ";
            Assert.Equal("Please enter your last name.", Message(info.UpdateInfoCommand));
            info.LastName = "King";
            info.EmailAddress = "ada.king@example.com";
            Assert.Equal("Your information was saved.", Message(info.UpdateInfoCommand));
            RunningApp.Until(() => mainMenu.MenuItems.First().Text == "Ada King");

            RunningApp.Tap(userMenu.UpdateContactOptionsCommand);
            var options = app.Shows<UpdateContactOptionsViewModel>(vm => vm.EmailReceipts);
            options.EmailReceipts = false;
            options.OptIn = true;
            Assert.Equal("Your preferences were saved.", Message(options.UpdateOptionsCommand));
            var saved = Client().GetContactOptionsAsync(mainMenu.CurrentUser.AuthToken).GetAwaiter().GetResult();
            Assert.True(saved.OptIn && !saved.EmailReceipts);

            RunningApp.Tap(userMenu.UpdatePasswordCommand);
            var password = app.Shows<UpdatePasswordViewModel>();
            password.CurrentPassword = "secret-12";
            password.NewPassword = "short";
            Assert.Equal("The new password is too short.", Message(password.UpdatePasswordCommand));
            password.NewPassword = "secret-34";
            password.ConfirmNewPassword = "secret-43";
            Assert.Equal("The passwords do not match.", Message(password.UpdatePasswordCommand));
            password.ConfirmNewPassword = "secret-34";
            password.CurrentPassword = "secret-21";
            Assert.Equal("The current password is not correct.", Message(password.UpdatePasswordCommand));
            password.CurrentPassword = "secret-12";
            Assert.Equal("Your password was changed.", Message(password.UpdatePasswordCommand));
            var login = app.Shows<LoginViewModel>();
            login.Email = "ada.king@example.com";
            login.Password = "secret-34";
            RunningApp.Tap(login.LoginCommand);
            RunningApp.Until(() => mainMenu.MenuItems.First().Text == "Ada King");

            RunningApp.Tap(mainMenu.MenuItemSelectedCommand, mainMenu.MenuItems.First());
            RunningApp.Tap(app.Shows<UserMenuViewModel>().LogoutCommand);
            RunningApp.Until(() => mainMenu.MenuItems.First().Text == "Sign In");
        }
    }
}
