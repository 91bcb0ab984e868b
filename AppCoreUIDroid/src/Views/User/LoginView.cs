/*
 * Builds the login screen with one button per external authentication provider listed by the view
 * model. Each button is inflated from a layout and styled with color and icon resources looked up
 * by the provider's name. A click finds the button's provider in _externalAuthButtons and runs
 * StartExternalLoginCommand with it. A later PropertyChanged notification for ExternalAuthUri
 * opens that URI in another app through a view intent. The PropertyChanged subscription, the click
 * handlers and the dictionary entries are set up in OnViewCreated and undone in OnDestroyView.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using AppCore.Annotations;
using AppCore.ViewModels.User;
using AppCoreUI.DroidResources;
using AppCoreUI.Droid.Extensions;
using Humanizer;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MibeRex.Entities;
using Xamarin.Essentials;
using ContextExtensions = AppCoreUI.Droid.Extensions.ContextExtensions;

namespace AppCoreUI.Droid.Views.User
{
    [HideBasket]
    public class LoginView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.User_Login;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var extAuthLayout = view.FindViewById<LinearLayout>(Resource.Id.ExternalProviders);
            // Cleared first so that creating the view again does not stack new buttons on old
            // ones.
            extAuthLayout.RemoveAllViews();

            foreach (var provider in ViewModel.ExternalAuthenticationProviders)
            {
                // Inflated with no parent and hard-cast, so the item layout's root must be a
                // Button or an InvalidCastException follows.
                var button = (Button) this.BindingInflate(Resource.Layout.User_Login_ExternalProviderItem, null);
                SetupProviderButton(button, provider);
                extAuthLayout.AddView(button);
            }

            ViewModel.PropertyChanged += ViewModelPropertyChanged;

            // The constants pair each field with a code given to AddFocusCommand; EmailError maps to
            // Email and PasswordError to Password.
            AddFocusCommand(
                new[] { Tuple.Create(LoginViewModel.EmailError, Resource.Id.Email), Tuple.Create(LoginViewModel.PasswordError, Resource.Id.Password) },
                ViewModel.LoginCommand
            );
        }

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();
            
            Title = ViewModel.Title;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            ViewModel.PropertyChanged -= ViewModelPropertyChanged;
            foreach (var button in _externalAuthButtons.Keys)
            {
                button.Click -= OnExternalAuthButtonClicked;
            }
            _externalAuthButtons.Clear();
        }

        private void SetupProviderButton(Button button, LoginProviderSlug provider)
        {
            var providerSlug = provider;
            // Example: a slug whose text is Example becomes providerName Example and providerLower
            // example. That selects the color resource example and the drawable login_example.
            var providerName = providerSlug.ToString().Titleize();
            var providerLower = providerName.ToLowerInvariant();

            // GetIdentifier returns 0 when no color of that name exists, and GetColor(0) then
            // throws Resources.NotFoundException.
            var providerColorId = Resources.GetIdentifier(providerLower, "color", Activity.PackageName);        
#pragma warning disable CS0618
            button.SetLegacyButtonColorStates((int)Resources.GetColor(providerColorId));
#pragma warning restore CS0618
        
            var iconName = $"login_{providerLower}";
            var iconId = Resources.GetIdentifier(iconName, "drawable", Activity.PackageName);
            var iconDrawable = Resources.GetDrawable(iconId);
#pragma warning disable CS0618
            // The icon is tinted with the button's default text color so it matches the label.
            iconDrawable.SetLegacyTint(new Color(button.TextColors.DefaultColor));
#pragma warning restore CS0618
            button.SetCompoundDrawablesWithIntrinsicBounds(iconDrawable, null, null, null);

            var fontScale = Resources.System.Configuration.FontScale;
            // A font scale above 1.0 (larger system text) picks the accessible label key. Exactly
            // 1.0 or less uses the standard key.
            var labelKey = fontScale > 1f ? "Login_LoginWithProviderLabelAccessible": "Login_LoginWithProviderLabel";

            // The provider name is passed as the format argument of the localized label.
            button.Text = GetLanguage(labelKey, providerName);
            button.Click += OnExternalAuthButtonClicked;
            // Indexer assignment, so setting up the same button twice keeps one entry.
            _externalAuthButtons[button] = providerSlug;
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every change notification for ExternalAuthUri starts a new activity, whatever the
            // previous value was.
            if (e.PropertyName == nameof(ViewModel.ExternalAuthUri))
            {
                LaunchBrowserForExternalAuth();
            }
        }

        private void OnExternalAuthButtonClicked(object sender, EventArgs args)
        {
            // Buttons with no entry, for example after the dictionary is cleared in OnDestroyView,
            // are ignored.
            if (_externalAuthButtons.TryGetValue(sender as Button, out var provider))
            {
                ViewModel.StartExternalLoginCommand.Execute(provider);
            }
        }

        private void LaunchBrowserForExternalAuth()
        {
            var intent = new Intent(Intent.ActionView);
            intent.SetData(Android.Net.Uri.Parse(ViewModel.ExternalAuthUri.ToString()));
            StartActivity(intent);
        }

        private LoginViewModel ViewModel => (LoginViewModel) base.ViewModel;

        /// <summary>
        /// Maps each inflated provider button to its provider. It is filled by SetupProviderButton
        /// and emptied in OnDestroyView.
        /// </summary>
        private readonly IDictionary<Button, LoginProviderSlug> _externalAuthButtons = new Dictionary<Button, LoginProviderSlug>();
    }
}
