/*
 * One-way binding that shows a bound Drawable in an ImageView and hides the view when there is no
 * drawable.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace AppCoreUI.Droid.Binding
{
    [Preserve(AllMembers = true)]
    public class ImageViewDrawableBinding : MvxAndroidTargetBinding
    {
        protected ImageView View => (ImageView)Target;

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
        public override Type TargetType => typeof(Drawable);

        public ImageViewDrawableBinding(ImageView imageView) : base(imageView)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            // Null or any non-Drawable value sets the view to Gone, so it takes no layout space,
            // and its previous image stays set.
            if (!(value is Drawable drawable))
            {
                View.Visibility = ViewStates.Gone;
                return;
            }

            // Made visible before the image is set, so a view hidden by an earlier null value
            // reappears.
            View.Visibility = ViewStates.Visible;
            View.SetImageDrawable(drawable);
        }
    }
}
