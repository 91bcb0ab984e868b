/*
 * Binding that recolors the left-border layer of a view's layered background with the theme's
 * border color each time a value is set; the color comes from the theme, whatever string is bound.
 */
using System;
using Android.Graphics.Drawables;
using Android.Views;
using AppCoreUI.DroidResources;
using AppCoreUI.Droid.Extensions;
using MvvmCross.Platforms.Android.Binding.Target;

namespace AppCoreUI.Droid
{
    public class LeftBorderOverrideTintBinding : MvxAndroidTargetBinding
    {
        private View View => (View)Target;

        public LeftBorderOverrideTintBinding(View view) : base(view)
        {
        }


        public override Type TargetType => typeof(string);


        protected override void SetValueImpl(object target, object value)
        {
            // The view's background must be a LayerDrawable holding a gradient under the
            // LeftBorder id; otherwise the casts throw, since they sit outside the try block.
            var leftBorder = (GradientDrawable)((LayerDrawable)View.Background).FindDrawableByLayerId(Resource.Id.LeftBorder);
            try
            {
                // Errors while reading or setting the theme color are swallowed, leaving the
                // border unchanged.
                var color = Android.App.Application.Context.GetThemeColor(Resource.Attribute.olo_color_spo_border);
                leftBorder.SetColor(color.ToArgb());
            }
            catch { }
        }
    }
}
