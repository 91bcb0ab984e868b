/*
 * The label text lives in _label whether or not a view exists. The Label setter always stores it
 * and updates the text view only while one is attached. OnCreateView builds the spinner and label
 * row and seeds the new text view from the stored text, so a label set before showing still
 * appears.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace AppCoreUI.Droid.Dialogs
{
    /// <summary>
    /// The blocking loading dialog: a spinner and a label. The label can change while it shows.
    /// It can't be cancelled; LoadingIndicatorDisplay dismisses it.
    /// </summary>
    public class LoadingIndicatorFragment : DialogFragment
    {
        private string _label;
        private TextView _labelView;

        public LoadingIndicatorFragment()
        {
            Cancelable = false;
        }

        public string Label
        {
            get => _label;
            set
            {
                _label = value;
                if (_labelView != null)
                {
                    _labelView.Text = value;
                }
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var layout = new LinearLayout(Activity) { Orientation = Orientation.Horizontal };
            layout.AddView(new ProgressBar(Activity) { Indeterminate = true });
            _labelView = new TextView(Activity) { Text = _label };
            layout.AddView(_labelView);
            return layout;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Clearing the reference stops Label from writing to a destroyed view; a later
            // OnCreateView creates a fresh text view from _label.
            _labelView = null;
        }
    }
}
