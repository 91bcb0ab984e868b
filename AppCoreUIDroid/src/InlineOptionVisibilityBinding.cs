/*
 * Expands or collapses a layout from a boolean binding value, animating the change with a slide
 * transition started on its parent.
 */
using Android.Transitions;
using Android.Views;
using AppCoreUI.DroidResources;
using MvvmCross.Platforms.Android.Binding.Target;
using System;

namespace AppCoreUI.Droid
{
    public class InlineOptionVisibilityBinding : MvxAndroidTargetBinding
	{
		public InlineOptionVisibilityBinding(ViewGroup target) : base(target)
		{
		}

		public override Type TargetType => typeof(ViewGroup);

		/// <summary>
		/// Null values are dropped here, so the layout keeps its last state until a boolean
		/// arrives.
		/// </summary>
		public override void SetValue(object value)
		{
			if (value != null)
				base.SetValue(value);
		}

		protected override void SetValueImpl(object target, object value)
		{
			var layout = target as ViewGroup;

			if (layout == null || !(value is bool))
				return;
            var expand = (bool)value;

            var parent = layout.Parent as ViewGroup;
            if (parent == null)
                return;

            var layoutParams = layout.LayoutParameters;

            if (layoutParams == null)
                return;

            var transition = TransitionInflater.From(WhiteLabelApp.OloApp.AppContext).InflateTransition(Resource.Transition.ChangeBoundsSlideTop);

            TransitionManager.BeginDelayedTransition(parent, transition);

            // False collapses the layout to zero height; true restores wrap-content so it takes
            // its content's natural height.
            layoutParams.Height = !expand ? 0 : ViewGroup.LayoutParams.WrapContent;
            layout.LayoutParameters = layoutParams;
		}
	}
}
