using System;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace AppCoreUI.Droid.Extensions
{
    public static class DrawableExtensions
    {
        /// <summary>
        /// Tints the drawable with a colour filter, which works on every API level (drawable
        /// tinting needs API 23). Mutate the drawable first so other users of it keep their colour.
        /// </summary>
        [Obsolete("Colour-filter tinting; prefer tint lists where the API level allows.")]
        public static void SetLegacyTint(this Drawable drawable, Color color)
        {
            drawable.SetColorFilter(color, PorterDuff.Mode.SrcIn);
        }
    }

    public static class ColorExtensions
    {
        /// <summary>
        /// The ARGB colour with its alpha replaced; 0.7 gives alpha 178.
        /// </summary>
        public static int ColorWithAlpha(this int color, float alpha)
        {
            return (color & 0x00FFFFFF) | ((int)(alpha * 255) << 24);
        }
    }
}
