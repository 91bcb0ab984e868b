/*
 * Binding target that gives a view the list-button accessibility role by replacing its
 * accessibility delegate with one wrapping a ListButtonTypeDecorator.
 */
using System;
using Android.Views;
using AppCoreUI.Droid.Accessibility;
using MvvmCross.Platforms.Android.Binding.Target;

namespace AppCoreUI.Droid.Binding
{
    [Preserve(AllMembers = true)]
    public class AdaListButtonBinding : MvxAndroidTargetBinding
    {
        private View View => Target as View;

        public AdaListButtonBinding(View view) : base(view)
        {
        }

        public override Type TargetType => typeof(string);

        protected override void SetValueImpl(object target, object value)
        {
            // The bound value is ignored; each update reinstalls the same delegate, replacing
            // whatever delegate was set before.
            View.SetAccessibilityDelegate(new ViewAccessibilityDelegate(new ListButtonTypeDecorator()));
        }
    }
}
