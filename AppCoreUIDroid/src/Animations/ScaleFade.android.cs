/*
 * Implements a visibility transition that scales and fades views in or out together.
 * CaptureStartValues records each view's current scale and alpha under private keys. OnAppear and
 * OnDisappear choose scale and alpha ranges and pass them to CreateAnimation, which prefers a
 * captured start value when it differs from the view's present state. The three resulting
 * animators run as one set. Hardware rendering is on only while alpha changes, and a
 * transition-end listener puts the view's original scale and alpha back.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Transitions;
using Android.Util;
using Android.Views;
using AppCore.Extensions;
using AppCoreUI.Droid.Extensions;

namespace AppCoreUI.Droid.Animations
{
    public class ScaleFade : Visibility
    {
        /// <summary>
        /// Start values are stored in TransitionValues.Values under these keys; the namespacing
        /// keeps them apart from keys other transitions capture for the same view.
        /// </summary>
        private const string ScaleXPropertyKey = "AppCoreUI.Droid.Transitions:ScaleFade:ScaleX";
        private const string ScaleYPropertyKey = "AppCoreUI.Droid.Transitions:ScaleFade:ScaleY";
        private const string AlphaPropertyKey = "AppCoreUI.Droid.Transitions:ScaleFade:Alpha";

        private const string AlphaProperty = "alpha";

        private const float Transparent = 0f;
        private const float Opaque = 1f;
        private const float FullSize = 1f;

        /// <summary>
        /// The scale to apply when disappearing.
        /// </summary>
        public float DisappearScale { get; set; }

        public ScaleFade()
        {
            // Both public constructors set DisappearScale to 0, so by default a view grows from
            // nothing when appearing and shrinks to nothing when disappearing.
            DisappearScale = Transparent;
        }

        public ScaleFade(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DisappearScale = Transparent;
        }

        /// <summary>
        /// Called by the MXA framewore to initialize a new instance based on a handle provided by the
        /// runtime if one already exists.
        /// </summary>
        /// <param name="javaRef">A <see cref="IntPtr"/> containing the JNI handle to a Java peer object.</param>
        /// <param name="transfer">A <see cref="JniHandleOwnership"/> instance indicating how to map instances.</param>
        protected ScaleFade(IntPtr javaRef, JniHandleOwnership transfer) : base(javaRef, transfer)
        {
        }

        public override void CaptureStartValues(TransitionValues transitionValues)
        {
            // Visibility needs its own captured values to decide whether OnAppear or OnDisappear
            // is called, so the base capture runs before the scale and alpha entries are added.
            base.CaptureStartValues(transitionValues);

            var view = transitionValues.View;
            if (view == null)
            {
                return;
            }

            transitionValues.Values.Add(ScaleXPropertyKey, view.ScaleX);
            transitionValues.Values.Add(ScaleYPropertyKey, view.ScaleY);
            transitionValues.Values.Add(AlphaPropertyKey, view.Alpha);
        }

        public override Animator OnAppear(ViewGroup sceneRoot, View view, TransitionValues startValues, TransitionValues endValues)
        {
            // Ranges are multipliers of the view's current values. With the defaults and a view at
            // scale 1 and alpha 1, appearing runs 0→1 for both scale and alpha.
            var scale = new AnimationRange
            {
                Start = DisappearScale,
                End = FullSize
            };

            var alpha = new AnimationRange
            {
                Start = Transparent,
                End = Opaque
            };

            return CreateAnimation(view, scale, alpha, startValues);
        }

        public override Animator OnDisappear(ViewGroup sceneRoot, View view, TransitionValues startValues, TransitionValues endValues)
        {
            // Disappearing mirrors OnAppear: full size down to DisappearScale, and opaque down to
            // transparent.
            var scale = new AnimationRange
            {
                Start = FullSize,
                End = DisappearScale
            };

            var alpha = new AnimationRange
            {
                Start = Opaque,
                End = Transparent
            };

            return CreateAnimation(view, scale, alpha, startValues);
        }

        /// <summary>
        /// Multiplies the view's present scale and alpha by each range. For example, a view at
        /// scale 0.8 given a 0→1 range animates from 0 to 0.8.
        /// </summary>
        private Animator CreateAnimation(View view, AnimationRange scale, AnimationRange alpha, TransitionValues values)
        {
            var initialScaleX = view.ScaleX;
            var initialScaleY = view.ScaleY;
            var initialAlpha = view.Alpha;

            var startScaleX = initialScaleX * scale.Start;
            var startScaleY = initialScaleY * scale.Start;
            var startAlpha = initialAlpha * alpha.Start;

            var endScaleX = initialScaleX * scale.End;
            var endScaleY = initialScaleY * scale.End;
            var endAlpha = initialAlpha * alpha.End;

            // A captured start value replaces the computed one only when it differs from the
            // view's current value. For example, a captured alpha of 0.4 against a current alpha
            // of 1 starts the fade at 0.4.
            if (values != null)
            {
                if (GetFloat(values, ScaleXPropertyKey, out var scaleX) && !scaleX.EpsilonEquals(initialScaleX))
                {
                    startScaleX = scaleX;
                }

                if (GetFloat(values, ScaleYPropertyKey, out var scaleY) && !scaleY.EpsilonEquals(initialScaleY))
                {
                    startScaleY = scaleY;
                }

                if (GetFloat(values, AlphaPropertyKey, out var alphaValue) && !alphaValue.EpsilonEquals(initialAlpha))
                {
                    startAlpha = alphaValue;
                }
            }

            SetValues(view, startScaleX, startScaleY, startAlpha);

            var xAnimator = ObjectAnimator.OfFloat(view, View.ScaleXs, startScaleX, endScaleX);
            var yAnimator = ObjectAnimator.OfFloat(view, View.ScaleYs, startScaleY, endScaleY);
            var alphaAnimator = ObjectAnimator.OfFloat(view, AlphaProperty, startAlpha, endAlpha);

            // Hardware rendering is on only while alpha animates; the end handler turns it off and
            // restores the view's original alpha.
            var alphaAnimatorListener = new OloAnimatorListener();
            alphaAnimatorListener.AnimationStart = () => OnAlphaAnimationStart(view);
            alphaAnimatorListener.AnimationEnd = () => OnAlphaAnimationEnd(view, initialAlpha);
            alphaAnimator.AddListener(alphaAnimatorListener);

            // The listener is added to the transition rather than to an animator, so scale and
            // alpha return to their originals only after the whole transition ends. This also
            // applies to a disappearing view that finished at scale 0.
            var transitionListener = new OloTransitionListener();
            transitionListener.TransitionEnd = () => { SetValues(view, initialScaleX, initialScaleY, initialAlpha); };
            AddListener(transitionListener);

            var animatorSet = new AnimatorSet();
            animatorSet.PlayTogether(xAnimator, yAnimator, alphaAnimator);
            return animatorSet;
        }

        private void SetValues(View view, float scaleX, float scaleY, float alpha)
        {
            view.ScaleX = scaleX;
            view.ScaleY = scaleY;
            view.Alpha = alpha;
        }

        /// <summary>
        /// Returns false, with -1 as the output, when the entry is null, so the caller keeps its
        /// computed start value.
        /// </summary>
        private bool GetFloat(TransitionValues values, string property, out float propertyValue)
        {
            propertyValue = -1f;
            var value = values.Values[property];
            if (value == null)
            {
                return false;
            }

            propertyValue = (float)value;
            return true;
        }

        private void OnAlphaAnimationStart(View view)
        {
            view.EnableHardwareRendering(true);
        }

        private void OnAlphaAnimationEnd(View view, float alpha)
        {
            view.EnableHardwareRendering(false);
            view.Alpha = alpha;
        }

        private struct AnimationRange
        {
            public float Start { get; set; }
            public float End { get; set; }
        }
    }
}
