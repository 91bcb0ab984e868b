/*
 * Binding that colors the left-border layer of a RelativeLayout's background from a bool: true
 * uses the theme's body accent color and false uses the body text color.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using AppCoreUI.Droid.Extensions;
using MvvmCross.Platforms.Android.Binding.Target;
using static AppCoreUI.DroidResources.Resource.Id;
using static AppCoreUI.DroidResources.Resource.Attribute;


namespace AppCoreUI.Droid.Binding
{
    [Preserve(AllMembers = true)]
    public class LeftBorderTintBinding : MvxAndroidTargetBinding
    {
        private RelativeLayout View => (RelativeLayout)Target;

        public LeftBorderTintBinding(RelativeLayout relativeLayout) : base(relativeLayout)
        {
        }

        public override System.Type TargetType => typeof(bool);

        protected override void SetValueImpl(object target, object value)
        {
            // Requires the background to be a LayerDrawable whose layer with id LeftBorder is a
            // GradientDrawable; otherwise the casts throw, or the lookup returns null and SetColor
            // throws.
            var shape = (GradientDrawable)((LayerDrawable)View.Background).FindDrawableByLayerId(LeftBorder);

            // The value must be a boxed bool, so null throws here. The chosen theme attribute is
            // resolved to a color through the application context below.
            var color = (bool)value ? olo_color_body_accent : olo_color_body_text;

            shape.SetColor((int)Application.Context.GetThemeColor(color));
        }
    }
}
