/*
 * Reports a disabled view to accessibility services as selected but enabled.
 */
using Android.Views;
using Android.Views.Accessibility;
using AppCoreUI.Droid.Accessibility;
using MvvmCross;
using MvvmCross.Localization;

namespace AppCoreUI.Droid
{
    public class DisabledToSelectedConverterDecorator : AccessibilityDecorator
    {
        public DisabledToSelectedConverterDecorator(IAccessibilityDecorator decorator = null) : base(decorator)
        {
        }

        protected override void OnInitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info)
        {
            // Selected must read Enabled before Enabled is forced to true, or every node would
            // appear unselected.
            info.Selected = !info.Enabled;
            info.Enabled = true;
        }
    }
}
