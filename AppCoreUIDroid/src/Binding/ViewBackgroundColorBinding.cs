/*
 * One-way binding that sets a view's background to a bound Android color.
 */
using System;
using Android.Graphics;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace AppCoreUI.Droid.Binding
{
    [Preserve(AllMembers = true)]
    public class ViewBackgroundColorBinding : MvxAndroidTargetBinding
    {
        private View View => (View)Target;

        public ViewBackgroundColorBinding(View view) : base(view)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
        public override Type TargetType => typeof(Color);

        protected override void SetValueImpl(object target, object value)
        {
            // The value must be a boxed Color, so null throws on unboxing. A background that is
            // not already a plain color drawable is replaced by one.
            Color color = (Color)value;

            View.SetBackgroundColor(color);
        }
    }
}
