/*
 * Marks a view as a button for accessibility services and makes it clickable when the host view is
 * enabled.
 */
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;

namespace AppCoreUI.Droid.Accessibility
{
    public class ButtonTypeDecorator : ApplyTypeDecorator
    {
        public ButtonTypeDecorator(IAccessibilityDecorator decorator = null) : base(JavaWidgetClassNames.Button, decorator) { }

        protected override void OnInitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info)
        {
            // The OR-assignment keeps a clickable flag set earlier, so a disabled host adds
            // nothing.
            info.Clickable |= host.Enabled;
            base.OnInitializeAccessibilityNodeInfo(host, info);
        }
    }
}
