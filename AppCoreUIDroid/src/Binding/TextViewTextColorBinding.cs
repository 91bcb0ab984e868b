/*
 * One-way binding that changes a TextView's text color by animating from the last bound color to
 * the new one over 250 milliseconds.
 */
using System;
using Android.Animation;
using Android.Graphics;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace AppCoreUI.Droid.Binding
{
    [Preserve(AllMembers = true)]
    public class TextViewTextColorBinding : MvxAndroidTargetBinding
    {
        private const int AnimationDuration = 250;
        /// <summary>
        /// The property name that ObjectAnimator drives; it maps to the view's setTextColor(int)
        /// setter.
        /// </summary>
        private const string TextColorProperty = "textColor";

        private TextView View => (TextView)Target;
        /// <summary>
        /// Starts as Transparent, so the first bound color fades in from transparent. It records
        /// the last target color, not the color shown partway through an animation.
        /// </summary>
        private Color _previousColor = Color.Transparent;

        public TextViewTextColorBinding(TextView textView) : base(textView)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
        public override Type TargetType => typeof(Color);

        protected override void SetValueImpl(object target, object value)
        {
            var currentColor = (Color)value;
            // A repeated color starts no animation; a first value of Transparent therefore leaves
            // the view's color untouched.
            if (_previousColor == currentColor) return;

            // Each ARGB channel is interpolated by the ArgbEvaluator set below between the
            // recorded previous color and the new one.
            var colorAnimator = ObjectAnimator.OfArgb(View, TextColorProperty, (int)_previousColor, (int)currentColor);
            colorAnimator.SetEvaluator(new ArgbEvaluator());
            colorAnimator.SetDuration(AnimationDuration);
            colorAnimator.Start();

            _previousColor = currentColor;
        }
    }
}
