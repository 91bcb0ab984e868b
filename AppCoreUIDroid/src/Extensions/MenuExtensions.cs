using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Extensions
{
    public static class MenuExtensions
    {
        /// <summary>
        /// Gives the menu item the icon tinted with the header text colour, so it reads on the
        /// toolbar. A menu without the item is left alone.
        /// </summary>
        public static void SetTintedIconToMenuItem(this IMenu menu, int itemId, Drawable icon, Context context)
        {
            var item = menu.FindItem(itemId);
            if (item == null || icon == null)
            {
                return;
            }

            icon = icon.Mutate();
#pragma warning disable CS0618
            icon.SetLegacyTint(context.GetThemeColor(Resource.Attribute.olo_color_header_text));
#pragma warning restore CS0618
            item.SetIcon(icon);
        }
    }
}
