/*
 * WebView client that shows a loading indicator while pages load, sends tel: links to the phone
 * dialer and reports page start, success, error and finish through optional callbacks. Each
 * overridden callback also checks whether going back or forward became possible or impossible, and
 * it raises NavigationHistoryChanged only when one of them changed. UI work is posted to the
 * fragment's activity, so none of it runs once the fragment has no activity.
 */
using System;
using Android.Support.V4.App;
using Android.Webkit;
using AppCore;
using MvvmCross;

namespace AppCoreUI.Droid
{
    public class OloWebViewClient : WebViewClient
    {
        /// <summary>
        /// Resolved once at construction and shared by the start, finish and error callbacks.
        /// </summary>
        private ILoadingIndicatorDisplay _loadingIndicator;
        private Fragment _fragment;
        private WebView _webView;
        /// <summary>
        /// The last seen navigation state; it is read from the WebView at construction, so the
        /// first check fires only on a real change.
        /// </summary>
        private bool _canGoBack;
        private bool _canGoForward;
        /// <summary>
        /// Set by the older error callback and cleared at page start and finish, so OnPageFinished
        /// skips the success callbacks for a failed load.
        /// </summary>
        private bool _pageLoadFailed;

        /// <summary>
        /// Returns true to keep the WebView from loading a URL itself; asked only after tel:
        /// handling.
        /// </summary>
        public Func<string, bool> OverrideUrlLoading { get; set; }

        public Action<string> PageLoadStarted { get; set; }

        public Action<ClientError, string, string> PageLoadError { get; set; }

        public Action<string> PageLoadSuccess { get; set; }

        /// <summary>
        /// Raised after a success and also from the older error callback, with the failing URL.
        /// </summary>
        public Action<string> PageLoadFinished { get; set; }
        public Action NavigationHistoryChanged { get; set; }

        public OloWebViewClient(Fragment fragment, WebView webView)
        {
            _fragment = fragment;
            _loadingIndicator = Mvx.Resolve<ILoadingIndicatorDisplay>();
            _webView = webView;
            _canGoBack = _webView.CanGoBack();
            _canGoForward = _webView.CanGoForward();
        }

        [Obsolete]
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            bool result = false;
            // The prefix match ignores case, so a link starting with "TEL:" also opens the dialer;
            // with no activity the link falls through to OverrideUrlLoading.
            if (url.StartsWith("tel:", StringComparison.InvariantCultureIgnoreCase) && _fragment?.Activity != null)
            {
                var fragmentActivity = _fragment.Activity;
                var intent = new Android.Content.Intent(Android.Content.Intent.ActionDial, Android.Net.Uri.Parse(url));
                fragmentActivity.StartActivity(intent);
                result = true;
            }
            else if (OverrideUrlLoading?.Invoke(url) == true)
                result = true;
            else
                result = base.ShouldOverrideUrlLoading(view, url);

            // The check runs whichever branch was taken.
            CheckNavigationHistoryChanged();

            return result;
        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            // The newer overload passes the URL string on, so both overloads share one path.
            return ShouldOverrideUrlLoading(view, request.Url.ToString());
        }

        public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            // Reset before the indicator is shown, so an error on an earlier load does not hide
            // this page's success.
            _pageLoadFailed = false;

            // Posted to the UI thread with a localized loading message.
            _fragment?.Activity?.RunOnUiThread(() => _loadingIndicator.ShowIndicator(Mvx.IoCProvider.Resolve<MvvmCross.Localization.IMvxLanguageBinder>().GetText("DefaultLoadingMessage")));
            PageLoadStarted?.Invoke(url);
            CheckNavigationHistoryChanged();
        }

        [Obsolete]
        public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
            base.OnReceivedError(view, errorCode, description, failingUrl);
            // Marks the load as failed so the OnPageFinished that follows does not report success;
            // PageLoadFinished is raised here instead, with the failing URL.
            _pageLoadFailed = true;
            _fragment?.Activity?.RunOnUiThread(() => _loadingIndicator.HideIndicator());
            PageLoadError?.Invoke(errorCode, description, failingUrl);
            PageLoadFinished?.Invoke(failingUrl);
            CheckNavigationHistoryChanged();
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            _fragment?.Activity?.RunOnUiThread(() => _loadingIndicator.HideIndicator());
            // Success and finish are raised only for a load that did not fail; the flag is then
            // cleared for the next load.
            if (!_pageLoadFailed)
            {
                PageLoadSuccess?.Invoke(url);
                PageLoadFinished?.Invoke(url);
            }
            _pageLoadFailed = false;
            CheckNavigationHistoryChanged();
        }

        public override void DoUpdateVisitedHistory(WebView view, string url, bool isReload)
        {
            base.DoUpdateVisitedHistory(view, url, isReload);
            CheckNavigationHistoryChanged();
        }


        /// <summary>
        /// This and the following pass-through overrides keep the base behavior and only add the
        /// navigation check.
        /// </summary>
        public override void OnLoadResource(WebView view, string url)
        {
            base.OnLoadResource(view, url);
            CheckNavigationHistoryChanged();
        }

        public override void OnFormResubmission(WebView view, Android.OS.Message dontResend, Android.OS.Message resend)
        {
            base.OnFormResubmission(view, dontResend, resend);
            CheckNavigationHistoryChanged();
        }

        public override void OnReceivedClientCertRequest(WebView view, ClientCertRequest request)
        {
            base.OnReceivedClientCertRequest(view, request);
            CheckNavigationHistoryChanged();
        }

        /// <summary>
        /// This newer error callback leaves the failure flag and the indicator as they are and only
        /// checks the navigation state.
        /// </summary>
        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
            CheckNavigationHistoryChanged();
        }

        public override void OnPageCommitVisible(WebView view, string url)
        {
            base.OnPageCommitVisible(view, url);
            CheckNavigationHistoryChanged();
        }

        public override void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm)
        {
            base.OnReceivedHttpAuthRequest(view, handler, host, realm);
            CheckNavigationHistoryChanged();
        }

        public override void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            base.OnReceivedHttpError(view, request, errorResponse);
            CheckNavigationHistoryChanged();
        }

        public override void OnReceivedLoginRequest(WebView view, string realm, string account, string args)
        {
            base.OnReceivedLoginRequest(view, realm, account, args);
            CheckNavigationHistoryChanged();
        }

        public override void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
        {
            base.OnReceivedSslError(view, handler, error);
            CheckNavigationHistoryChanged();
        }

        [Obsolete]
        public override void OnTooManyRedirects(WebView view, Android.OS.Message cancelMsg, Android.OS.Message continueMsg)
        {
            base.OnTooManyRedirects(view, cancelMsg, continueMsg);
            CheckNavigationHistoryChanged();
        }

        public override void OnScaleChanged(WebView view, float oldScale, float newScale)
        {
            base.OnScaleChanged(view, oldScale, newScale);
            CheckNavigationHistoryChanged();
        }

        public override void OnUnhandledInputEvent(WebView view, Android.Views.InputEvent e)
        {
            base.OnUnhandledInputEvent(view, e);
            CheckNavigationHistoryChanged();
        }

        public override void OnUnhandledKeyEvent(WebView view, Android.Views.KeyEvent e)
        {
            base.OnUnhandledKeyEvent(view, e);
            CheckNavigationHistoryChanged();
        }

        public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
        {
            // The base result is returned unchanged after the check.
            var result = base.ShouldInterceptRequest(view, request);
            CheckNavigationHistoryChanged();
            return result;
        }

        [Obsolete]
        public override WebResourceResponse ShouldInterceptRequest(WebView view, string url)
        {
            var result = base.ShouldInterceptRequest(view, url);
            CheckNavigationHistoryChanged();
            return result;
        }

        public override bool ShouldOverrideKeyEvent(WebView view, Android.Views.KeyEvent e)
        {
            var result = base.ShouldOverrideKeyEvent(view, e);
            CheckNavigationHistoryChanged();
            return result;
        }

        private void CheckNavigationHistoryChanged()
        {
            // Runs on the UI thread because CanGoBack and CanGoForward are read from the WebView.
            _fragment?.Activity?.RunOnUiThread(() =>
            {
                if (_webView == null)
                    return;

                var canGoBack = _webView.CanGoBack();
                var canGoForward = _webView.CanGoForward();
                // After going from page A to page B, CanGoBack turns true and the event fires
                // once; later checks with no change stay silent.
                if (canGoBack != _canGoBack || canGoForward != _canGoForward)
                {
                    _canGoBack = canGoBack;
                    _canGoForward = canGoForward;
                    NavigationHistoryChanged?.Invoke();
                }
            });
        }
    }
}
