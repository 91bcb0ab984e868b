using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AppCoreUI.Droid.Controls
{
    /// <summary>
    /// A number between a minus and a plus button. A tap doesn't change the number: it asks for
    /// the value one lower or higher through ValueChangeRequested, and the owner sets Value once
    /// the change is made. The value doesn't go below zero.
    /// </summary>
    public class Incrementer : LinearLayout
    {
        private readonly Button _decrementButton;
        private readonly TextView _valueText;
        private readonly Button _incrementButton;
        private int _value;

        public Incrementer(Context context) : this(context, null)
        {
        }

        public Incrementer(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Horizontal;
            _decrementButton = new Button(context) { Text = "-" };
            _valueText = new TextView(context);
            _incrementButton = new Button(context) { Text = "+" };
            AddView(_decrementButton);
            AddView(_valueText);
            AddView(_incrementButton);

            _decrementButton.Click += (sender, e) => ValueChangeRequested?.Invoke(this, _value - 1);
            _incrementButton.Click += (sender, e) => ValueChangeRequested?.Invoke(this, _value + 1);
            Value = 0;
        }

        /// <summary>
        /// Raised with the value asked for.
        /// </summary>
        public event EventHandler<int> ValueChangeRequested;

        public int Value
        {
            get => _value;
            set
            {
                _value = value;
                _valueText.Text = value.ToString();
                _decrementButton.Enabled = value > 0;
            }
        }
    }
}
