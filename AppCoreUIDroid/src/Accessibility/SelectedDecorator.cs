/*
 * Sets the node's selected state from a flag that can be changed after construction, so one
 * decorator can follow a view's selection.
 */
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;

namespace AppCoreUI.Droid.Accessibility
{
    public class SelectedDecorator : AccessibilityDecorator
    {
        private bool _isSelected;

        public SelectedDecorator(bool isSelected, IAccessibilityDecorator decorator = null)
            : base(decorator)
        {
            _isSelected = isSelected;
        }

        protected override void OnInitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info)
        {
            // The flag is read at each initialization, so a change to IsSelected takes effect the
            // next time the node info is built.
            info.Selected = IsSelected;
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }
    }
}
