/*
 * One-way binding that passes a collection of BindableRestaurant entries to an OloMap control
 * through its Restaurants property.
 */
using AppCoreUI.Droid.Controls;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;
using System;
namespace AppCoreUI.Droid.Binding
{
    [Preserve(AllMembers = true)]

    public class OloMapEntitiesBinding : MvxAndroidTargetBinding
    {
        OloMap View => (OloMap)Target;

        public OloMapEntitiesBinding(OloMap oloMap) : base(oloMap) { }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
        public override Type TargetType => typeof(OloMap);

        protected override void SetValueImpl(object target, object value)
        {
            // The value is cast, not converted: null is assigned as it is, and any other
            // collection type throws.
            View.Restaurants = (System.Collections.Generic.IEnumerable<AppCore.ViewModels.Adapters.BindableRestaurant>)value;
        }
    }
}
