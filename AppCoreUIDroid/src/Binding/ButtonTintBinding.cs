/*
 * One-way binding that applies a bound Android color to a Button as its legacy button color
 * states, through the SetLegacyButtonColorStates extension.
 */
using System;
using Android.Widget;
using AppCoreUI.Droid.Extensions;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

using static Android.Graphics.Color;
using Color = Android.Graphics.Color;

namespace AppCoreUI.Droid.Binding
{
    [Preserve(AllMembers = true)]
    public class ButtonTintBinding : MvxAndroidTargetBinding
    {
        private Button View => (Button)Target;

        public ButtonTintBinding(Button buttonView) : base(buttonView)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
        public override Type TargetType => typeof(Color);

        protected override void SetValueImpl(object target, object value)
        {
            // The value must be a boxed Color; null or another type makes this unboxing throw.
            var color = (Color) value;

            // The color is passed as its packed ARGB int.
            View.SetLegacyButtonColorStates((int) color);
        }
    }
}
