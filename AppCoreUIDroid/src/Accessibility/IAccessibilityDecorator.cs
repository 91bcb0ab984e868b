/*
 * Contract for adding accessibility details to a host view's node info.
 */
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;

namespace AppCoreUI.Droid.Accessibility
{
	public interface IAccessibilityDecorator
	{
		void InitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info);
	}
}
