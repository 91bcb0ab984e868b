/*
 * Animates a view's layout height linearly between a start height and a target height, requesting
 * a layout pass on each frame.
 */
using Android.Views.Animations;

namespace AppCoreUI.Droid.Extensions
{
    public class ResizeAnimation : Animation
	{
		private int _targetHeight;
		private int _startHeight;
		private Android.Views.View _viewToAnimate;

		public ResizeAnimation(Android.Views.View viewToAnimate, int targetHeight, int startHeight)
		{
			_viewToAnimate = viewToAnimate;
			_targetHeight = targetHeight;
			_startHeight = startHeight;
		}

		protected override void ApplyTransformation (float interpolatedTime, Transformation t)
		{
			// Example: start 100, target 300 and interpolated time 0.25 give 100 + 200 × 0.25 =
			// 150 pixels.
			var newHeight = (int)(_startHeight + (_targetHeight - _startHeight) * interpolatedTime);
			_viewToAnimate.LayoutParameters.Height = newHeight;
			_viewToAnimate.RequestLayout ();
		}

		public override bool WillChangeBounds()
		{
			return true;
		}
	}
}
