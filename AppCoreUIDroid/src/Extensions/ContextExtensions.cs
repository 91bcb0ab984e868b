using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace AppCoreUI.Droid.Extensions
{
    public static class ContextExtensions
    {
        /// <summary>
        /// The colour a theme attribute (such as olo_color_background) holds in the context's
        /// theme; transparent when the theme doesn't define it.
        /// </summary>
        public static Color GetThemeColor(this Context context, int attributeId)
        {
            var typedValue = new TypedValue();
            context.Theme.ResolveAttribute(attributeId, typedValue, true);
            return new Color(typedValue.Data);
        }

        /// <summary>
        /// Density-independent pixels to pixels, rounded; 16 dp at density 2.625 is 42 px.
        /// </summary>
        public static int DpToPx(this Context context, int dp)
        {
            return (int)Math.Round(dp * context.Resources.DisplayMetrics.Density);
        }

        /// <summary>
        /// The drawable named by an image path such as "menu_info.png": the file name without its
        /// extension names the drawable resource. Null for an empty path or an unknown drawable.
        /// </summary>
        public static Drawable GetDrawableByPath(this Context context, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            var name = System.IO.Path.GetFileNameWithoutExtension(path);
            var id = context.Resources.GetIdentifier(name, "drawable", context.PackageName);
            return id == 0 ? null : context.Resources.GetDrawable(id);
        }
    }
}
