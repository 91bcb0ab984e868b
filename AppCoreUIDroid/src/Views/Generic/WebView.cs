/*
 * Shows a web page inside the app. The view turns on JavaScript in its WebView, then loads the
 * view model's address once loading completes, turning the local scheme into an asset path. Links
 * the view model claims go to its command instead of loading.
 */
using Android.OS;
using Android.Views;
using AppCore.ViewModels.Generic;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Generic
{
    /// <summary>
    /// In-app web page of a WebViewModel. A "local://" address names a file shipped in Assets; a
    /// link the view model handles in the app goes to its ProcessUrlCommand instead of loading.
    /// </summary>
    public class WebView : FragmentBase
    {
        private const string LocalScheme = "local://";
        private const string AssetsUrl = "file:///android_asset/";

        private Android.Webkit.WebView _webView;

        protected override int LayoutId => Resource.Layout.WebView;

        /// <summary>
        /// A subclass can override this to clear the cache, disk files included, each time the view
        /// is created.
        /// </summary>
        protected virtual bool ClearCacheOnLaunch => false;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _webView = view.FindViewById<Android.Webkit.WebView>(Resource.Id.WebView);
            _webView.Settings.JavaScriptEnabled = true;
            if (ClearCacheOnLaunch)
            {
                _webView.ClearCache(true);
            }

            _webView.SetWebViewClient(new OloWebViewClient(this, _webView)
            {
                OverrideUrlLoading = OnOverrideUrlLoading
            });
        }

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            Title = ViewModel.Title;
            var url = ViewModel.Url;
            _webView.LoadUrl(url.StartsWith(LocalScheme) ? AssetsUrl + url.Substring(LocalScheme.Length) : url);
        }

        private bool OnOverrideUrlLoading(string url)
        {
            // Returning false lets the WebView load the link itself; returning true stops the load
            // after the command gets the address.
            if (!ViewModel.ShouldHandleUrlInApp(url))
            {
                return false;
            }

            ViewModel.ProcessUrlCommand.Execute(url);
            return true;
        }

        private WebViewModel ViewModel => (WebViewModel) base.ViewModel;
    }
}
