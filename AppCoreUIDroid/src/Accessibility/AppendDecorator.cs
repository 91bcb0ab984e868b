using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;

namespace AppCoreUI.Droid.Accessibility
{
    public class AppendDecorator : AccessibilityDecorator
    {
        private readonly string _text;

        public AppendDecorator(string text, IAccessibilityDecorator decorator = null) : base(decorator)
        {
            _text = text;
        }

        /// <summary>
        /// Applies this decorators rule to the given AccessibilityNodeInfo object.
        /// </summary>
        /// <param name="info">The AccessibilityNodeInfo object to initialize.</param>
        protected override void OnInitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info)
        {
            // Append the given text to this view's ContentDescription
            info.ContentDescription = info.ContentDescription + " " + _text;
        }
    }
}
