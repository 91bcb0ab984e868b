// Stand-in for Android.Webkit: a web view that fetches nothing from the web. LoadUrl records the address in
// its history and tells the client the page started and finished loading; a file:///android_asset/ page
// shows the shipped asset's text (PageText, stand-in only).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
    public enum ClientError { Unknown = -1 }

    public enum MixedContentHandling { AlwaysAllow = 0, NeverAllow = 1, CompatibilityMode = 2 }

    public class WebSettings : Java.Lang.Object
    {
        public enum PluginState { On, OnDemand, Off }

        internal WebSettings() { }

        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public MixedContentHandling MixedContentMode { get; set; }
        public void SetPluginState(PluginState state) { }
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class WebResourceError : Java.Lang.Object { }
    public class WebResourceResponse : Java.Lang.Object { }
    public class ClientCertRequest : Java.Lang.Object { }
    public class HttpAuthHandler : Java.Lang.Object { }
    public class SslErrorHandler : Java.Lang.Object { }

    public class WebView : ViewGroup
    {
        readonly List<string> _history = new List<string>();
        int _current = -1;
        WebViewClient _client = new WebViewClient();

        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url => _current >= 0 ? _history[_current] : null;

        /// <summary>Stand-in only: the text of the page shown, read from the app's assets; null for other pages.</summary>
        public string PageText { get; private set; }

        public void SetWebViewClient(WebViewClient client) => _client = client ?? new WebViewClient();

        public void ClearCache(bool includeDiskFiles) { }

        public void LoadUrl(string url) => Looper.Run(() =>
        {
            _history.RemoveRange(_current + 1, _history.Count - _current - 1);
            _history.Add(url);
            _current++;
            Loaded(url);
        });

        public bool CanGoBack() => _current > 0;
        public bool CanGoForward() => _current < _history.Count - 1;

        public void GoBack()
        {
            if (CanGoBack())
                Looper.Run(() => Loaded(_history[--_current]));
        }

        void Loaded(string url)
        {
            const string assets = "file:///android_asset/";
            PageText = null;
            // Addresses outside the asset folder load as blank pages: PageText stays null and the
            // client still hears the page finished.
            if (url.StartsWith(assets, StringComparison.Ordinal))
                using (var reader = new System.IO.StreamReader(Context.Assets.Open(url.Substring(assets.Length))))
                    PageText = reader.ReadToEnd();
            // Every load, GoBack included, reports a null favicon and isReload false, with no
            // error callback and no ShouldOverrideUrlLoading call first, unlike Android's WebView.
            _client.OnPageStarted(this, url, null);
            _client.DoUpdateVisitedHistory(this, url, false);
            _client.OnPageFinished(this, url);
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        [Obsolete]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        [Obsolete]
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
        public virtual void DoUpdateVisitedHistory(WebView view, string url, bool isReload) { }
        public virtual void OnLoadResource(WebView view, string url) { }
        public virtual void OnFormResubmission(WebView view, Message dontResend, Message resend) { }
        public virtual void OnReceivedClientCertRequest(WebView view, ClientCertRequest request) { }
        public virtual void OnPageCommitVisible(WebView view, string url) { }
        public virtual void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm) { }
        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse) { }
        public virtual void OnReceivedLoginRequest(WebView view, string realm, string account, string args) { }
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) { }
        [Obsolete]
        public virtual void OnTooManyRedirects(WebView view, Message cancelMsg, Message continueMsg) { }
        public virtual void OnScaleChanged(WebView view, float oldScale, float newScale) { }
        public virtual void OnUnhandledInputEvent(WebView view, InputEvent e) { }
        public virtual void OnUnhandledKeyEvent(WebView view, KeyEvent e) { }
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;
        [Obsolete]
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) => null;
        public virtual bool ShouldOverrideKeyEvent(WebView view, KeyEvent e) => false;
    }
}
