/*
 * Runs an external sign-in either inside an embedded WebView or by handing the auth URI to another
 * app through a view intent. The view model's ForceWebView flag picks the path. On the WebView
 * path, each page the client reports as loaded goes to UrlProcessor together with the view model.
 * On the other path, launching raises the view model's ExternalLoginInProcess flag. OnPause copies
 * that flag into a field, and OnResume uses it to decide whether to show a warning icon, a warning
 * label and a try-again control, which relaunches the same intent.
 */
using System;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AppCore.Annotations;
using AppCore.Services;
using AppCore.ViewModels.User;
using AppCoreUI.DroidResources;
using AppCoreUI.Droid.Extensions;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.ViewModels;
using Uri = System.Uri;

namespace AppCoreUI.Droid.Views.User
{
    [HideBasket]
    public class ExternalLoginView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.User_Login_ExternalLogin;

        private TextView _tryAgainButton;
        private WebView _webView;

        /// <summary>
        /// Copy of ExternalLoginInProcess taken at the last OnPause. It is false until the fragment
        /// has paused once, so the first OnResume never shows the failure views.
        /// </summary>
        private bool _externalAuthInProgress;

        public ExternalLoginView() => _externalAuthInProgress = false;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The try-again control is a TextView found by the ButtonContainer id. Its click
            // handler is removed in OnDestroyView.
            _tryAgainButton = View.FindViewById<TextView>(Resource.Id.ButtonContainer);
            _tryAgainButton.Click += OnTryAgainButtonClicked;

            _webView = view.FindViewById<WebView>(Resource.Id.WebView);
            // Wide viewport with overview mode lets the page scale to fit the screen. Mixed
            // content is never allowed, so HTTP resources on an HTTPS page are blocked.
            _webView.Settings.LoadWithOverviewMode = true;
            _webView.Settings.UseWideViewPort = true;
            _webView.Settings.JavaScriptEnabled = true;
            _webView.Settings.MixedContentMode = MixedContentHandling.NeverAllow;
            _webView.Settings.SetPluginState(WebSettings.PluginState.On);

            // The client reports each successful page load through PageLoadSuccess, which forwards
            // the loaded URL to WebViewPageLoaded.
            _webView.SetWebViewClient(new OloWebViewClient(this, _webView)
            {
                PageLoadSuccess = url => { WebViewPageLoaded(url); }
            });
        }

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            Title = ViewModel.Title;

            if (ViewModel.ForceWebView)
            {
                _webView.LoadUrl(ViewModel.ExternalAuthUri.ToString());
            }
            else
            {
                // The WebView is hidden because the sign-in happens in whatever activity handles
                // ACTION_VIEW for the URI.
                _webView.Visibility = ViewStates.Gone;
                LaunchExternalLoginActivity();
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // The failure views show only after returning from the other app. Example: the user
            // leaves for the browser and comes back without finishing. The pause stored true, the
            // flag is still true and ForceWebView is false, so the warnings appear.
            SetAuthFailureViewVisibility(_externalAuthInProgress &&
                                         ViewModel.ExternalLoginInProcess &&
                                         !ViewModel.ForceWebView);
        }

        public override void OnPause()
        {
            base.OnPause();

            // Read at pause, after LaunchExternalLoginActivity has set the flag, so the next
            // OnResume can tell the user left for the other app.
            _externalAuthInProgress = ViewModel.ExternalLoginInProcess;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            if (_tryAgainButton != null)
            { 
                _tryAgainButton.Click -= OnTryAgainButtonClicked;
            }
        }

        private void SetAuthFailureViewVisibility(bool visible)
        {
            View.FindViewById<ImageView>(Resource.Id.WarningIcon).Visibility = visible ? ViewStates.Visible : ViewStates.Gone;            
            View.FindViewById<TextView>(Resource.Id.WarningLabel).Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            _tryAgainButton.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        private void OnTryAgainButtonClicked(object sender, EventArgs e) => LaunchExternalLoginActivity();

        private void LaunchExternalLoginActivity()
        {
            var intent = new Intent(Intent.ActionView);
            // The System.Uri is passed through its string form into Android's Uri type.
            intent.SetData(Android.Net.Uri.Parse(ViewModel.ExternalAuthUri.ToString()));
            StartActivity(intent);

            // Set only after StartActivity returns. If no activity handles the intent,
            // StartActivity throws and the flag stays unchanged.
            ViewModel.ExternalLoginInProcess = true;
        }

        private void WebViewPageLoaded(string url)
        {
            // new Uri throws UriFormatException for a string that is not an absolute URI.
            UrlProcessor.ProcessExternalAuthUri(new Uri(url), ViewModel);
            SetInitialAdaFocus();
        }

        /// <summary>
        /// The as cast yields null when the base view model is of another type.
        /// </summary>
        private ExternalLoginViewModel ViewModel => base.ViewModel as ExternalLoginViewModel;
    }
}
