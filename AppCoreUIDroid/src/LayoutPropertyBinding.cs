/*
 * One-way MvvmCross target binding over a view that declares the layout params type as its target
 * type and holds a setter taking a value and the params.
 */
using System;
using Android.Widget;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.Target;
using MvvmCross.Binding;

namespace AppCoreUI.Droid
{
    public class LayoutPropertyBinding<T, TValue, TParams> : MvxAndroidTargetBinding where T : View where TParams : ViewGroup.LayoutParams
    {
        private Action<TValue, TParams> _setParameters;

        public LayoutPropertyBinding(T target, Action<TValue, TParams> setParameters) : base(target)
        {
            _setParameters = setParameters;
        }

        /// <summary>
        /// The target type is the layout params type, not TValue.
        /// </summary>
        public override Type TargetType => typeof(TParams);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
