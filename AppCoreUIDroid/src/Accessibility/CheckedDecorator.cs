/*
 * Exposes a fixed checked state on the node, so accessibility services treat the view as a
 * checkable item.
 */
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;

namespace AppCoreUI.Droid.Accessibility
{
    public class CheckedDecorator : AccessibilityDecorator
    {
        private readonly bool _isChecked;

        public CheckedDecorator(bool isChecked, IAccessibilityDecorator decorator = null)
            : base(decorator)
        {
            _isChecked = isChecked;
        }

        protected override void OnInitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info)
        {
            // The state is captured at construction, so a change in the checked value needs a new
            // decorator.
            info.Checkable = true;
            info.Checked = _isChecked;
        }
    }
}
