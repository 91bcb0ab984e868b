/*
 * Puts an optional prefix and a localized position text, formatted with Position and Total, in
 * front of what a screen reader reads for a collection item.
 */
using System;
using Android.Views;
using Android.Views.Accessibility;
using AppCoreUI.Droid.Accessibility;
using MvvmCross;

namespace AppCoreUI.Droid
{
    public class CollectionItemDecorator : PrependDecorator
    {
        private string _positionText;

        public CollectionItemDecorator(int position, int total, string prefix = "", IAccessibilityDecorator decorator = null) : base(prefix, decorator)
        {
            Prefix = prefix;
            Position = position;
            Total = total;

            // The localized format is looked up once, at construction.
            _positionText = Mvx.Resolve<MvvmCross.Localization.IMvxLanguageBinder>().GetText("Android_ADA_CollectionItemDecorator_ItemPosition");
        }

        public string Prefix { get; set; }
        public int Position { get; set; }
        public int Total { get; set; }

        protected override void OnInitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info)
        {
            // Text is rebuilt on every call, so changes to Prefix, Position or Total show up; with
            // an empty Prefix it starts with a space, and after the trailing ", " the base adds
            // one more space before the item's own text.
            Text = Prefix + " " + String.Format(_positionText, Position, Total) + ", ";
            base.OnInitializeAccessibilityNodeInfo(host, info);
        }
    }
}
