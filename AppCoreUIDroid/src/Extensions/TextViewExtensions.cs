using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.InputMethods;
using Android.Widget;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Extensions
{
    public static class TextViewExtensions
    {
        private const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

        /// <summary>
        /// Tints one compound drawable (the icon beside the label) with the button's text colour.
        /// </summary>
        public static void TintDrawable(this Button button, CompoundDrawableIndex index)
        {
            var drawable = button.GetCompoundDrawables()[(int)index];
            if (drawable == null)
            {
                return;
            }

#pragma warning disable CS0618
            drawable.Mutate().SetLegacyTint(new Color(button.TextColors.DefaultColor));
#pragma warning restore CS0618
        }

        /// <summary>
        /// Applies the font family the layout names in android:fontFamily.
        /// </summary>
        public static void SetFontFromStyle(this TextView textView, Context context, IAttributeSet attrs)
        {
            var fontFamily = attrs?.GetAttributeValue(AndroidNamespace, "fontFamily");
            if (string.IsNullOrEmpty(fontFamily))
            {
                return;
            }

            textView.SetTypeface(Typeface.Create(fontFamily, TypefaceStyle.Normal));
        }

        /// <summary>
        /// A text view whose layout gives no android:textColor takes the theme's body text colour.
        /// </summary>
        public static void SetupTextViewFromStyle(this TextView textView, Context context, IAttributeSet attrs)
        {
            if (attrs?.GetAttributeValue(AndroidNamespace, "textColor") != null)
            {
                return;
            }

            textView.SetTextColor(context.GetThemeColor(Resource.Attribute.olo_color_body_text));
        }

        /// <summary>
        /// Background of the colour, darker while pressed and faded while disabled.
        /// </summary>
        [Obsolete("State-list backgrounds for API levels without button tinting.")]
        public static void SetLegacyButtonColorStates(this Button button, int color)
        {
            var background = new StateListDrawable();
            background.AddState(new[] { Android.Resource.Attribute.StatePressed }, new ColorDrawable(new Color(ViewExtensions.Darken(color))));
            background.AddState(new[] { -Android.Resource.Attribute.StateEnabled }, new ColorDrawable(new Color(color.ColorWithAlpha(0.5f))));
            background.AddState(new int[0], new ColorDrawable(new Color(color)));
            button.SetBackgroundAndPreservePadding(background);
        }

        /// <summary>
        /// Focuses the field and shows the keyboard for it.
        /// </summary>
        public static void ShowSoftInput(this EditText editText)
        {
            editText.RequestFocus();
            var inputMethodManager = editText.Context.GetSystemService(Context.InputMethodService) as InputMethodManager;
            inputMethodManager?.ShowSoftInput(editText, ShowFlags.Implicit);
        }
    }
}
