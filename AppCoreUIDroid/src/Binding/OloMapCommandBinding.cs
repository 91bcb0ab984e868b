/*
 * One-way binding that hands a bound ICommand to an OloMap control's Command property.
 */
using System;
using System.Windows.Input;
using AppCoreUI.Droid.Controls;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace AppCoreUI.Droid.Binding
{
    [Preserve(AllMembers = true)]
    public class OloMapCommandBinding : MvxAndroidTargetBinding
    {
        OloMap View => (OloMap)Target;

        public OloMapCommandBinding(OloMap oloMap) : base(oloMap) { }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
        public override Type TargetType => typeof(OloMap);

        protected override void SetValueImpl(object target, object value)
        {
            // Null passes through as a null command; a non-null value that is not an ICommand
            // makes this cast throw.
            View.Command = (ICommand)value;
        }
    }
}
