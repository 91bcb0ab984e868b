/*
 * Variant of the shared WebView screen that turns ClearCacheOnLaunch on.
 */
using AppCoreUI.Droid.Views.Generic;

namespace AppCoreUI.Droid.Views.Checkout
{
    public class LinkLoyaltyWebView : WebView
    {
        protected override bool ClearCacheOnLaunch => true;
    }
}
