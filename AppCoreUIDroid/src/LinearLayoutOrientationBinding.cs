/*
 * One-way binding that sets a LinearLayout's orientation from a bound Orientation value.
 */
using System;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace AppCoreUI.Droid
{
    public class LinearLayoutOrientationBinding : MvxAndroidTargetBinding
    {
        public LinearLayoutOrientationBinding(LinearLayout target) : base(target)
        {
        }

        public override Type TargetType => typeof(Orientation);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValueImpl(object target, object value)
        {
            // A null value leaves the current orientation in place.
            if (value == null)
                return;

            var linearLayout = target as LinearLayout;
            // The value is cast directly, so it must already be an Orientation, for example the
            // result of a boolean converter.
            linearLayout.Orientation = (Orientation)value;
            linearLayout.Invalidate();
        }
    }
}
