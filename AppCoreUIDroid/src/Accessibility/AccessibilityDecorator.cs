/*
 * Base for chained accessibility decorators, each holding an optional inner decorator that runs
 * after it on the same node.
 */
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;

namespace AppCoreUI.Droid.Accessibility
{
    public abstract class AccessibilityDecorator : IAccessibilityDecorator
    {
        IAccessibilityDecorator _decorator;

        protected AccessibilityDecorator(IAccessibilityDecorator decorator = null)
        {
            _decorator = decorator;
        }

        protected abstract void OnInitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info);

        public void InitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info)
        {
            // This decorator's own rule runs first, so the inner decorator sees its changes and
            // can overwrite them; a null inner decorator ends the chain.
            OnInitializeAccessibilityNodeInfo(host, info);
            _decorator?.InitializeAccessibilityNodeInfo(host, info);
        }
    }
}
