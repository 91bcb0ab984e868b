/*
 * Places a shared highlight view over whichever of three inline option buttons is selected, sizes
 * it to the button minus half its padding, and animates moves between buttons. When the button
 * hasn't been laid out yet or its height is still changing, the highlight is hidden and placement
 * is retried after a short delay.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Transitions;
using Android.Views;
using Android.Widget;
using AppCore.ViewModels.Adapters;
using AppCoreUI.DroidResources;
using MvvmCross.Platforms.Android.Binding.Target;
using AppCore.Configuration;

namespace AppCoreUI.Droid
{
	public class InlineOptionSelectionHighlightBinding : MvxAndroidTargetBinding
	{
		/// <summary>
		/// Static and filled by the first instance, so every binding shares one mapping from
		/// selection to button id.
		/// </summary>
		private static readonly Dictionary<InlineOptionSelection, int> Buttons = new Dictionary<InlineOptionSelection, int>();

		const float PaddingDividend = 2.0f;

		public InlineOptionSelectionHighlightBinding(View target) : base(target)
		{
			if (Buttons.Count == 0)
			{
				Buttons.Add(InlineOptionSelection.First, Resource.Id.FirstInlineButton);
				Buttons.Add(InlineOptionSelection.Second, Resource.Id.SecondInlineButton);
				Buttons.Add(InlineOptionSelection.Third, Resource.Id.ThirdInlineButton);
			}
		}

		public override Type TargetType => typeof(View);

		protected override void SetValueImpl(object target, object value)
		{
			var optionValue = value as IMenuOptionInline;
			// Bindings for unselected options do nothing; only the selected option moves the
			// highlight.
			if (target == null || optionValue == null || !optionValue.IsSelected)
				return;

			var parent = (target as View)?.Parent as ViewGroup;
			int height = parent.FindViewById(Buttons[optionValue.InlineSelection]).Height;

			SetHighlight(optionValue.InlineSelection, parent, height);
		}

		private void SetHighlight(InlineOptionSelection selection, ViewGroup parent, int buttonHeight)
		{
			var view = parent.FindViewById(Resource.Id.InlineHighlight);

			if (view.Width == 0)
				view.Visibility = ViewStates.Invisible;

            var targetButton = parent.FindViewById(Buttons[selection]);
            // Half of each padding is trimmed: a 200×60 button with 16 padding on every side gives
            // a 184×44 highlight, offset 8 from the button's left and top.
            var paddingLeft = targetButton.PaddingLeft / PaddingDividend;
            var paddingRight = targetButton.PaddingRight / PaddingDividend;
            var paddingTop = targetButton.PaddingTop / PaddingDividend;
            var paddingBottom = targetButton.PaddingBottom / PaddingDividend;
            var width = (int)(targetButton.Width - paddingLeft - paddingRight);
            var height = (int)(targetButton.Height - paddingTop - paddingBottom);

            // The expected height comes from the earlier measurement, and on a retry it is the
            // height seen last time, so the retries end once the height stops changing.
            if (targetButton.Height == 0 || targetButton.Height != buttonHeight)
            {
                view.Visibility = ViewStates.Invisible;

                DelayBind(selection, parent, targetButton.Height).ConfigureAwait(false);
                return;
            }

            // Only an already visible highlight animates; the first placement appears directly.
            if (view.Visibility == ViewStates.Visible)
            {
                var transition = TransitionInflater.From(parent.Context).InflateTransition(Resource.Transition.ChangeBounds);
                transition.AddTarget(view);
                TransitionManager.BeginDelayedTransition(parent, transition);
            }

			var layoutParameters = ((FrameLayout.LayoutParams)view.LayoutParameters) ?? new FrameLayout.LayoutParams(width, height);
			layoutParameters.Width = width;
			layoutParameters.Height = height;

			layoutParameters.LeftMargin = (int)(targetButton.Left + paddingLeft);
			layoutParameters.TopMargin = (int)(targetButton.Top + paddingTop);

            view.LayoutParameters = layoutParameters;
			view.Visibility = ViewStates.Visible;
		}

        private async Task DelayBind(InlineOptionSelection selection, ViewGroup parent, int height)
        {
            await Task.Delay(100);
            SetHighlight(selection, parent, height);
        }
	}
}
