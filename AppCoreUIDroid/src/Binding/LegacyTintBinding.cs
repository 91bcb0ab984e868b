/*
 * One-way binding that tints an ImageView with a single bound color.
 */
using System;
using Android.Content.Res;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;
using Color = Android.Graphics.Color;

namespace AppCoreUI.Droid.Binding
{
    [Preserve(AllMembers = true)]
    public class LegacyTintBinding : MvxAndroidTargetBinding
    {
        private ImageView View => (ImageView)Target;

        public LegacyTintBinding(ImageView view) : base(view)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
        public override Type TargetType => typeof(Color);

        protected override void SetValueImpl(object target, object value)
        {
            // Null or a non-Color value makes this unboxing throw.
            var color = (Color) value;
            // One empty state set matches every view state, so the tint stays the same whether the
            // view is pressed, disabled or in any other state.
            var states = new[] {new int[0]};
            View.ImageTintList = new ColorStateList(states, new[] {(int) color});
        }
    }
}
