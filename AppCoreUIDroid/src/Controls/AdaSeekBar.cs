using Android.Content;
using Android.Util;
using Android.Widget;

namespace AppCoreUI.Droid.Controls
{
    /// <summary>
    /// A seek bar that remembers the last position it accepted, so a screen reader's jump of
    /// several steps can be cut to one step from there.
    /// </summary>
    public class AdaSeekBar : SeekBar
    {
        public AdaSeekBar(Context context) : base(context)
        {
        }

        public AdaSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int PreviousPosition { get; set; }
    }
}
