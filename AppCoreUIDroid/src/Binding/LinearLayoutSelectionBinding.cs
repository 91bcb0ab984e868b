/*
 * Reorders the three children of a LinearLayout so the selected option moves from its previous
 * index to the index named by the new selection. The other children keep their relative order.
 * Each move removes a child and re-adds it at another index while a shared LayoutTransition is
 * attached, so the shift animates. The previous selection is remembered, because every move method
 * works out the child's current index from it.
 */
using System;

using AppCore.Configuration;

using Android.Animation;
using Android.Views;
using Android.Widget;

using JetBrains.Annotations;

using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace AppCoreUI.Droid.Binding
{
	/// <summary>
	/// This binding should be used to update the View by swapping places between the first and second button, to set the selected option 
	/// on top.
	/// </summary>
	public class LinearLayoutSelectionBinding : MvxAndroidTargetBinding
	{
		/// <summary>
		/// Built once and attached only around each reorder. Changing animations run 250 ms with no
		/// start delay. Appearing and Disappearing are disabled, so a child that is removed and
		/// re-added slides instead of fading.
		/// </summary>
		private readonly LayoutTransition _transition;

		/// <summary>
		/// The last applied selection. The move methods read it to find the index the selected
		/// child currently occupies.
		/// </summary>
		private InlineOptionSelection _previousSelection;
		/// <summary>
		/// Child indexes in the layout, so the layout must hold at least three children.
		/// </summary>
		private const int FirstPosition = 0;
		private const int SecondPosition = 1;
		private const int ThirdPosition = 2;

		private LinearLayout View => (LinearLayout)Target;

		public LinearLayoutSelectionBinding(LinearLayout linearLayout) : base(linearLayout)
		{
			_transition = new LayoutTransition();
			_transition.SetDuration(LayoutTransitionType.Changing, 250);
			_transition.SetStartDelay(LayoutTransitionType.Changing, 0);
			_transition.SetStartDelay(LayoutTransitionType.ChangeDisappearing, 0);
			_transition.SetStartDelay(LayoutTransitionType.ChangeAppearing, 0);
			_transition.DisableTransitionType(LayoutTransitionType.Disappearing);
			_transition.DisableTransitionType(LayoutTransitionType.Appearing);
			_transition.EnableTransitionType(LayoutTransitionType.Changing);
		}

		public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

		public override Type TargetType => typeof(InlineOptionSelection);

		protected override void SetValueImpl([NotNull] object target, [CanBeNull] object value)
		{
			var inlineOptionSelection = (InlineOptionSelection) value;
			// A repeated selection returns before any move, because moving again would shift a
			// child that is already in place.
			if (_previousSelection == inlineOptionSelection)
				return;

			switch (inlineOptionSelection)
			{
				case InlineOptionSelection.FirstButton:
					FirstButtonSelection();
					break;
				case InlineOptionSelection.SecondButton:
					SecondButtonSelection();
					break;
				case InlineOptionSelection.ThirdButton:
					ThirdButtonSelection();
					break;
			}
			_previousSelection = inlineOptionSelection;
		}

		/// <summary>
		/// Changes the position of each custom options, like this:
		/// ---------- 
		/// |   #0 x |
		/// |   #2   |
		/// |   #1   |
		/// ----------
		/// 
		/// Default position is #2 x, #0, #1
		/// 
		/// </summary>
		private void FirstButtonSelection()
		{
			View.LayoutTransition = _transition;
			// The selected child is assumed to sit at index 1 after SecondButton, otherwise at
			// index 2. For example, [A,B,C] from index 2 becomes [A,C,B] and then [C,A,B]; from
			// index 1 it becomes [B,A,C].
			int lastPosition = _previousSelection == InlineOptionSelection.SecondButton ? SecondPosition : ThirdPosition;
			for (int i = lastPosition; i > 0; i--)
			{
				View prev = View.GetChildAt(i - 1);
				View.RemoveView(prev);
				View.AddView(prev, i);
			}
			View.RequestLayout();
			View.LayoutTransition = null;
		}

		/// <summary>
		/// Changes the position of each custom options, like this:
		/// ---------- 
		/// |   #0   |
		/// | x #1   |
		/// |   #2   |
		/// ----------
		/// 
		/// Default position is #2 x, #0, #1
		/// 
		/// </summary>
		private void SecondButtonSelection()
		{
            View.LayoutTransition = _transition;
			// The selected child moves from fromPosition to index 1. From index 2, [A,B,C] becomes
			// [A,C,B]. From index 0, the middle child moves to the top instead, giving [B,A,C].
			var fromPosition = _previousSelection == InlineOptionSelection.FirstButton ? FirstPosition : ThirdPosition;
			if (fromPosition > SecondPosition)
			{
				View prev = View.GetChildAt(fromPosition - 1);
				View.RemoveView(prev);
                View.AddView(prev, ThirdPosition);
			}
			else if (fromPosition < SecondPosition)
			{
                View next = View.GetChildAt(fromPosition + 1);
				View.RemoveView(next);
				View.AddView(next, FirstPosition);
			}
			View.RequestLayout();
			View.LayoutTransition = null;
		}

		private void ThirdButtonSelection()
		{
			View.LayoutTransition = _transition;
			// Starts at the selected child's index (0 after FirstButton, otherwise 1) and pulls
			// each later child up one place. For example, from 0, [A,B,C] becomes [B,A,C] and then
			// [B,C,A].
			for (int i = _previousSelection == InlineOptionSelection.FirstButton ? FirstPosition : SecondPosition; i < ThirdPosition; i++)
			{
				View next = View.GetChildAt(i + 1);
				View.RemoveView(next);
				View.AddView(next, i);
			}
			View.RequestLayout();
			View.LayoutTransition = null;
		}
	}
}
