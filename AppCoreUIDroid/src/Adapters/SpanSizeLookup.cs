/*
 * Lets a GridLayoutManager ask an ISpannableAdapter how many columns each position spans.
 */
using Android.Support.V7.Widget;

namespace AppCoreUI.Droid.Adapters
{
#pragma warning disable IDE0060 // Remove unused parameter
    public class SpanSizeLookup : GridLayoutManager.SpanSizeLookup
    {
        private ISpannableAdapter _adapter;

        public SpanSizeLookup(ISpannableAdapter adapter)
        {
            _adapter = adapter;
        }

        public int MaxColumnCount => _adapter.MaxColumnCount;

        public override int GetSpanSize(int position)
        {
            // Queried per position on each layout pass, so span sizes track whatever the adapter
            // reports at that moment.
            return _adapter.SpanSizeForPosition(position);
        }
#pragma warning restore IDE0060 // Remove unused parameter
    }
}
