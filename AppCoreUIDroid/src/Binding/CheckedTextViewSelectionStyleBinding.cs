/*
 * One-way binding that picks a CheckedTextView's check mark from a SelectionStyle. Single
 * selection gets the theme's single-choice indicator and everything else gets the multiple-choice
 * indicator, both resolved from the application theme.
 */
using System;
using Android.Content.Res;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Widget;
using AppCore.ViewModels.Adapters;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace AppCoreUI.Droid.Binding
{
    [Preserve(AllMembers = true)]
    public class CheckedTextViewSelectionStyleBinding : MvxAndroidTargetBinding
    {
        public CheckedTextViewSelectionStyleBinding(CheckedTextView textView) : base(textView) { }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public override Type TargetType => typeof(SelectionStyle);

        protected override void SetValueImpl(object target, object value)
        {
            // This default covers null and non-SelectionStyle values, which therefore get the
            // multiple-choice indicator.
            var selectionStyle = SelectionStyle.Multi;

            if (value is SelectionStyle)
            {
                selectionStyle = (SelectionStyle)value;
            }

            var resId = global::Android.Resource.Attribute.ListChoiceIndicatorMultiple;
            // Only Single switches the attribute; Multi and any other SelectionStyle value keep
            // the multiple-choice one.
            if (selectionStyle == SelectionStyle.Single)
            {
                resId = global::Android.Resource.Attribute.ListChoiceIndicatorSingle;
            }

            var resolvedAttribute = new TypedValue();
            // Resolved against the application context's theme rather than the view's context;
            // with resolveRefs true, ResourceId holds the drawable resource the attribute points
            // to.
            WhiteLabelApp.OloApp.AppContext.Theme.ResolveAttribute(resId, resolvedAttribute, true);
            View.SetCheckMarkDrawable(resolvedAttribute.ResourceId);
        }

        private CheckedTextView View => Target as CheckedTextView;
    }
}
