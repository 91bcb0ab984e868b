using Android.Content;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Decorators
{
    /// <summary>
    /// A line between the rows of a vertical list, in the theme's border colour.
    /// </summary>
    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public DividerItemDecoration(Context context)
        {
            Divider = new ColorDrawable(context.GetThemeColor(Resource.Attribute.olo_color_spo_border));
        }

        /// <summary>
        /// The drawable drawn under each row but the last.
        /// </summary>
        public Drawable Divider { get; }
    }
}
