/*
 * Accessibility delegate that builds one spoken description for a view and then runs an optional
 * decorator chain on the node. For a view group it walks the visible, non-focusable parts of its
 * subtree and joins their descriptions, texts or hints with commas. For a single view it fills in
 * a description only when the node has none. The decorator runs last, so it sees the built
 * description and can change it.
 */
using System.Text;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;

namespace AppCoreUI.Droid.Accessibility
{
    public class ViewAccessibilityDelegate : View.AccessibilityDelegate
    {
        IAccessibilityDecorator _decorator;

        public ViewAccessibilityDelegate(IAccessibilityDecorator decorator = null)
        {
            _decorator = decorator;
        }

        public override void OnInitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info)
        {
            // The base fills the node from the view first, so the blank check below sees the
            // view's own description.
            base.OnInitializeAccessibilityNodeInfo(host, info);

            StringBuilder contentDescription = new StringBuilder();
            if (host is ViewGroup viewGroup)
            {
                BuildContentDescription(viewGroup, contentDescription);
            }
            else
            {
                // A leaf view keeps a description it already has; only a blank one is replaced by
                // its text or hint, and a focusable host gets nothing because
                // GetContentDescription skips focusable views.
                if (string.IsNullOrWhiteSpace(info.ContentDescription))
                {
                    GetContentDescription(host, contentDescription);
                }
            }

            // An empty builder leaves the description from the base untouched.
            if (contentDescription.Length > 0)
            {
                info.ContentDescription = contentDescription.ToString();
            }

            if (_decorator != null)
            {
                _decorator.InitializeAccessibilityNodeInfo(host, info);
            }
        }

        private void BuildContentDescription(ViewGroup viewGroup, StringBuilder description)
        {
            // A group that hides its descendants adds nothing, not even its own description.
            if (viewGroup.ImportantForAccessibility == ImportantForAccessibility.NoHideDescendants)
                return;

            if (!string.IsNullOrWhiteSpace(viewGroup.ContentDescription))
            {
                AppendText(description, viewGroup.ContentDescription);
            }

            var childCount = viewGroup.ChildCount;
            for (var i = 0; i < childCount; i++)
            {
                var child = viewGroup.GetChildAt(i);
                if (child is ViewGroup childViewGroup)
                {
                    // Only visible, non-focusable child groups are walked; a focusable or hidden
                    // group adds nothing for its whole subtree.
                    if (childViewGroup.Visibility == ViewStates.Visible && !childViewGroup.Focusable)
                        BuildContentDescription(childViewGroup, description);
                }
                else
                {
                    GetContentDescription(child, description);
                }
            }
        }

        private void GetContentDescription(View view, StringBuilder description)
        {
            // Leaf views are skipped when invisible, gone, marked unimportant or focusable.
            if (view.Visibility == ViewStates.Invisible
                || view.Visibility == ViewStates.Gone
                || view.ImportantForAccessibility == ImportantForAccessibility.No
                || view.ImportantForAccessibility == ImportantForAccessibility.NoHideDescendants
                || view.Focusable == true)
            {
                return;
            }

            // A description wins over text, and text over hint; a TextView with empty text and
            // hint "Name" adds "Name".
            if (!string.IsNullOrWhiteSpace(view.ContentDescription))
            {
                AppendText(description, view.ContentDescription);
                return;
            }
            if (view is TextView textView)
            {
                if (!string.IsNullOrWhiteSpace(textView.Text))
                {
                    AppendText(description, textView.Text);
                }
                else if (!string.IsNullOrWhiteSpace(textView.Hint))
                {
                    AppendText(description, textView.Hint);
                }
            }
        }

        private void AppendText(StringBuilder text, string appendText)
        {
            if (string.IsNullOrWhiteSpace(appendText)) return;

            // Parts are joined with a comma and space: adding "Pizza" then "Large" gives "Pizza,
            // Large".
            if (text.Length > 0)
            {
                text.Append(", " + appendText);
            }
            else
            {
                text.Append(appendText);
            }
        }
    }
}
