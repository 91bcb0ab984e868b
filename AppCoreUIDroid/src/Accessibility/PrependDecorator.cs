/*
 * Puts a text in front of what a screen reader reads for the view.
 */
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;

namespace AppCoreUI.Droid.Accessibility
{
    public class PrependDecorator : AccessibilityDecorator
    {
        public PrependDecorator(string text, IAccessibilityDecorator decorator = null) : base(decorator)
        {
            Text = text;
        }

        /// <summary>
        /// Settable so a subclass can rebuild it before each call, as CollectionItemDecorator does.
        /// </summary>
        public string Text { get; set; }

        protected override void OnInitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info)
        {
            // Edit fields get the prefix on the node's Text, other views on ContentDescription;
            // Text "Total" with a description "5 items" gives "Total 5 items".
            if (host is EditText)
            {
                info.Text = Text + " " + info.Text;
            }
            else
            {
                info.ContentDescription = Text + " " + info.ContentDescription;
            }
        }
    }
}
