/*
 * One-way binding that takes a drawable path string, resolves it against the button's context and
 * sets it as the compound button's button drawable.
 */
using System;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AppCoreUI.Droid.Extensions;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace AppCoreUI.Droid
{
    public class CompoundButtonImageBinding : MvxAndroidTargetBinding
	{
		protected CompoundButton View => (CompoundButton)Target;

		public CompoundButtonImageBinding(CompoundButton compoundButtonView) : base(compoundButtonView)
		{
		}

		public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

		public override Type TargetType => typeof(Drawable);

		protected override void SetValueImpl(object target, object value)
		{
			var drawable = View.Context.GetDrawableByPath((string)value);
			// A path that does not resolve leaves the previous drawable in place.
			if (drawable != null)
				View.SetButtonDrawable(drawable);
		}
	}
}
