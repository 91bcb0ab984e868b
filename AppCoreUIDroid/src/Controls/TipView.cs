using System;
using System.Globalization;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Widget;

namespace AppCoreUI.Droid.Controls
{
    /// <summary>
    /// Tip entry: an amount field, the tip as a share of the subtotal, and a button that applies
    /// the suggested tip (shown only when the basket suggests one).
    /// </summary>
    public class TipView : LinearLayout
    {
        private readonly EditText _amount;
        private readonly TextView _percentage;
        private readonly Button _suggestedTip;
        private decimal _suggestedTipPercentage;
        private decimal _suggestedTipAmount;
        private decimal _subTotal;

        public TipView(Context context) : this(context, null)
        {
        }

        public TipView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Vertical;
            _amount = new EditText(context);
            _percentage = new TextView(context);
            _suggestedTip = new Button(context) { Visibility = Android.Views.ViewStates.Gone };
            AddView(_amount);
            AddView(_percentage);
            AddView(_suggestedTip);

            _amount.AfterTextChanged += (sender, e) => UpdatePercentage();
            _suggestedTip.Click += (sender, e) => Value = _suggestedTipAmount;
        }

        /// <summary>
        /// The entered tip; text that isn't an amount counts as zero.
        /// </summary>
        public decimal Value
        {
            get => decimal.TryParse(_amount.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out var value) ? value : 0m;
            set => _amount.Text = value.ToString("0.00", CultureInfo.CurrentCulture);
        }

        public decimal SuggestedTipPercentage
        {
            get => _suggestedTipPercentage;
            set
            {
                _suggestedTipPercentage = value;
                UpdateSuggestedTip();
            }
        }

        public decimal SuggestedTipAmount
        {
            get => _suggestedTipAmount;
            set
            {
                _suggestedTipAmount = value;
                UpdateSuggestedTip();
            }
        }

        public decimal SubTotal
        {
            get => _subTotal;
            set
            {
                _subTotal = value;
                UpdatePercentage();
            }
        }

        /// <summary>
        /// Reads e.g. "18% ($4.50)".
        /// </summary>
        private void UpdateSuggestedTip()
        {
            var suggested = _suggestedTipAmount > 0 && _suggestedTipPercentage > 0;
            _suggestedTip.Visibility = suggested ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            _suggestedTip.Text = $"{_suggestedTipPercentage:0.##}% ({_suggestedTipAmount:C})";
        }

        /// <summary>
        /// The tip as a share of the subtotal, e.g. 3.00 of 20.00 reads "15%"; empty without a
        /// subtotal.
        /// </summary>
        private void UpdatePercentage()
        {
            _percentage.Text = _subTotal > 0 ? (Value / _subTotal).ToString("P0", CultureInfo.CurrentCulture) : string.Empty;
        }
    }
}
