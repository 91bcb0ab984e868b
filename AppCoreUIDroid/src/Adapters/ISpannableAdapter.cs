/*
 * Exposes a maximum column count and how many columns the item at a given position spans.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;

namespace AppCoreUI.Droid.Adapters
{
	public interface ISpannableAdapter
    {
        int MaxColumnCount { get; }
        int SpanSizeForPosition(int position);
    }
}
