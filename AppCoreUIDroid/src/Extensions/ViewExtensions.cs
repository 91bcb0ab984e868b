using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;
using AppCoreUI.DroidResources;
using MibeRex.Entities;

namespace AppCoreUI.Droid.Extensions
{
    public static class ViewExtensions
    {
        private const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

        /// <summary>
        /// Delay of the second focus in DoubleSetAdaFocus, long enough for the screen reader to
        /// have read out whatever took the focus meanwhile.
        /// </summary>
        private const int SecondFocusDelay = 360;

        /// <summary>
        /// Moves the screen reader's focus to the view after focusDelay ms, on the UI thread; with
        /// requestFocus the view also takes the input focus (an edit field gets the cursor).
        /// </summary>
        public static void SetAdaFocus(this View view, int focusDelay = 0, bool requestFocus = false)
        {
            new Handler(Looper.MainLooper).PostDelayed(() =>
            {
                if (requestFocus)
                {
                    view.RequestFocus();
                }

                view.SendAccessibilityEvent(EventTypes.ViewFocused);
            }, focusDelay);
        }

        /// <summary>
        /// Sets the focus now and again shortly after, for screens (a closing dialog) that take
        /// the focus back after the first attempt.
        /// </summary>
        public static void DoubleSetAdaFocus(this View view)
        {
            view.SetAdaFocus();
            view.SetAdaFocus(SecondFocusDelay);
        }

        /// <summary>
        /// Background of the given colour that darkens while the view is pressed.
        /// </summary>
        public static void AddPressedBackgroundState(this View view, int unpressedColor)
        {
            var background = new StateListDrawable();
            background.AddState(new[] { Android.Resource.Attribute.StatePressed }, new ColorDrawable(new Color(Darken(unpressedColor))));
            background.AddState(new int[0], new ColorDrawable(new Color(unpressedColor)));
            view.SetBackgroundAndPreservePadding(background);
        }

        /// <summary>
        /// Draws the view in a hardware layer while it animates; false returns it to normal drawing.
        /// </summary>
        public static void EnableHardwareRendering(this View view, bool enable)
        {
            view.SetLayerType(enable ? LayerType.Hardware : LayerType.None, null);
        }

        /// <summary>
        /// Setting a background resets the padding to the background's own; this keeps the
        /// view's padding as it was.
        /// </summary>
        public static void SetBackgroundAndPreservePadding(this View view, Drawable background)
        {
            var left = view.PaddingLeft;
            var top = view.PaddingTop;
            var right = view.PaddingRight;
            var bottom = view.PaddingBottom;
            view.Background = background;
            view.SetPadding(left, top, right, bottom);
        }

        /// <summary>
        /// Gives each menu item's view under the root its item's title as the spoken description.
        /// </summary>
        public static void SetupMenuAccessibility(this View root, IMenu menu)
        {
            for (var i = 0; i < menu.Size(); i++)
            {
                var item = menu.GetItem(i);
                var itemView = root.FindViewById(item.ItemId);
                if (itemView != null)
                {
                    itemView.ContentDescription = item.TitleFormatted?.ToString();
                }
            }
        }

        /// <summary>
        /// The row view shown for an adapter position, or null when the row is scrolled out of
        /// sight (a list only holds views for its visible rows).
        /// </summary>
        public static View GetViewForPosition(this ListView listView, int position)
        {
            return listView.GetChildAt(position - listView.FirstVisiblePosition);
        }

        /// <summary>
        /// Fills the footer: with showLegend, each label's icon beside its name; then the header
        /// and each label's disclaimer text. Empty when there are no disclaimers.
        /// </summary>
        public static void SetLegendAndDisclaimers(this LinearLayout layout, bool hasDisclaimers, bool showLegend, IEnumerable<MenuItemLabelDisclaimer> disclaimers, string headerLabel)
        {
            layout.RemoveAllViews();
            if (!hasDisclaimers)
            {
                return;
            }

            var context = layout.Context;
            if (showLegend)
            {
                foreach (var disclaimer in disclaimers)
                {
                    var legendItem = NewText(layout, disclaimer.Name);
                    legendItem.SetCompoundDrawablesWithIntrinsicBounds(context.GetDrawableByPath(disclaimer.ImageFileName), null, null, null);
                }
            }

            NewText(layout, headerLabel);
            foreach (var disclaimer in disclaimers.Where(d => !string.IsNullOrEmpty(d.Disclaimer)))
            {
                NewText(layout, disclaimer.Disclaimer);
            }
        }

        /// <summary>
        /// An image named by a file path in android:src ("menu_info.png") is loaded as the
        /// drawable of that name; resource references are left to the inflater.
        /// </summary>
        public static void LoadImageFromStyle(this ImageView imageView, Android.Content.Context context, IAttributeSet attrs)
        {
            var source = attrs?.GetAttributeValue(AndroidNamespace, "src");
            if (string.IsNullOrEmpty(source) || source.StartsWith("@"))
            {
                return;
            }

            imageView.SetImageDrawable(context.GetDrawableByPath(source));
        }

        /// <summary>
        /// The colour 20% darker, alpha kept.
        /// </summary>
        internal static int Darken(int color)
        {
            var c = new Color(color);
            return (int)new Color((int)(c.R * 0.8f), (int)(c.G * 0.8f), (int)(c.B * 0.8f), c.A);
        }

        private static TextView NewText(LinearLayout layout, string text)
        {
            var textView = new TextView(layout.Context) { Text = text };
            textView.SetTextColor(layout.Context.GetThemeColor(Resource.Attribute.olo_color_body_text));
            layout.AddView(textView);
            return textView;
        }
    }
}
