/*
 * Gives a list entry the button type while clearing its clickable flag, so no click is offered for
 * it.
 */
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;

namespace AppCoreUI.Droid.Accessibility
{
    public class ListButtonTypeDecorator : ApplyTypeDecorator
    {
        public ListButtonTypeDecorator(IAccessibilityDecorator decorator = null) : base(JavaWidgetClassNames.Button, decorator) { }

        protected override void OnInitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info)
        {
            // Unlike ButtonTypeDecorator, this overwrites any clickable value set earlier in the
            // chain.
            info.Clickable = false;
            base.OnInitializeAccessibilityNodeInfo(host, info);
        }
    }
}
