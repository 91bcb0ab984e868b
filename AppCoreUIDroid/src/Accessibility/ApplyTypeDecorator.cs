/*
 * Sets the class name that accessibility services read for a view to a given Java type name, so a
 * custom view can be announced as a standard widget. The static class supplies the Java names for
 * Button and ToggleButton.
 */
using Android.Views;
using Android.Views.Accessibility;

namespace AppCoreUI.Droid.Accessibility
{
    public class ApplyTypeDecorator : AccessibilityDecorator
    {
        private string _javaTypeName;
        public ApplyTypeDecorator(string javaTypeName, IAccessibilityDecorator decorator = null ) : base(decorator)
        {
            _javaTypeName = javaTypeName;
        }
        protected override void OnInitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info)
        {
            info.ClassName = _javaTypeName;
        }
    }

    public static class JavaWidgetClassNames
    {
        public static string Button = Java.Lang.Class.FromType(typeof(Android.Widget.Button)).Name;
        public static string ToggleButton = Java.Lang.Class.FromType(typeof(Android.Widget.ToggleButton)).Name;
    }
}
