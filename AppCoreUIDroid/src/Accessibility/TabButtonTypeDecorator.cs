using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;
using MvvmCross;
using MvvmCross.Localization;

namespace AppCoreUI.Droid.Accessibility
{
    public class TabButtonTypeDecorator : ApplyTypeDecorator
    {
        Java.Lang.String _clickAction;

        public TabButtonTypeDecorator(IAccessibilityDecorator decorator = null) : base(JavaWidgetClassNames.Button, decorator)
        {
            // The localized label replaces the default "double tap to activate" wording for
            // unselected tabs.
            _clickAction = new Java.Lang.String(Mvx.Resolve<IMvxLanguageBinder>().GetText("Android_ADA_TabButtonTypeDecorator_ClickAction"));
        }

        protected override void OnInitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info)
        {
            // Our tabs are really buttons disguised as tabs.
            // If it's already selected we don't want the user
            // to accidentally click the tab, so we don't
            // provide a click option for selected tabs.
            if (info.Selected)
            {
                info.AddAction(Android.Views.Accessibility.Action.Focus);
            }
            else // Not selected, provide a click option
            {
                info.ActionList.Add(new AccessibilityNodeInfo.AccessibilityAction((int)Android.Views.Accessibility.Action.Click, _clickAction));
            }
            base.OnInitializeAccessibilityNodeInfo(host, info);
        }
    }
}
