/*
 * Binds an image URL string to an ImageView. A non-blank URL shows the view and loads the image
 * with Picasso, without a fade. A null, non-string or blank value hides the view and clears its
 * image.
 */
using System;

using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

using JetBrains.Annotations;

using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

using Square.Picasso;

namespace AppCoreUI.Droid.Binding
{
    public class ImageViewImageUrlBinding : MvxAndroidTargetBinding
	{
		private readonly ViewStates _hiddenViewState;

		private ImageView View => Target as ImageView;

		/// <summary>
		/// The default, Gone, removes the view from layout when there is no URL. Invisible would
		/// keep its space.
		/// </summary>
		public ImageViewImageUrlBinding(ImageView imageView, ViewStates hiddenViewState = ViewStates.Gone) : base(imageView)
		{
			_hiddenViewState = hiddenViewState;
		}

		public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

		public override Type TargetType => typeof(string);

		protected override void SetValueImpl([NotNull] object target, [CanBeNull] object value)
		{
            if (!(value is string imageUrl) || string.IsNullOrWhiteSpace(imageUrl))
			{
				View.Visibility = _hiddenViewState;
				// Clearing the drawable stops an earlier image from showing if the view later
				// becomes visible before a new load finishes.
				View.SetImageDrawable(null);
				return;
			}

			View.Visibility = ViewStates.Visible;
            Picasso.With(View.Context).Load(imageUrl).NoFade().Into(View);
		}
	}

}
