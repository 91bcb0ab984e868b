/*
 * One-way binding that fills an MvxLinearLayout with menu item labels, and collapses the layout
 * when none of them has a mobile-app image.
 */
using System;
using AppCore.Extensions;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Plugin.Visibility;
using MibeRex.Entities;
using System.Collections.Generic;
using System.Linq;

namespace AppCoreUI.Droid.Binding
{
    [Preserve(AllMembers = true)]
    public class MenuItemLabelSourceBinding : MvxAndroidTargetBinding
    {
        public MenuItemLabelSourceBinding(MvxLinearLayout linearLayoutView) : base(linearLayoutView) { }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
        public override Type TargetType => typeof(IList<MenuItemLabel>);
        private MvxLinearLayout View => (MvxLinearLayout)Target;

        protected override void SetValueImpl(object target, object value)
        {
            IList<MenuItemLabel> labels = value as IList<MenuItemLabel>;

            // The layout is hidden for null, a value that is not an IList<MenuItemLabel>, an empty
            // list, or a list where no label has a "mobile-app" image URL; null Images counts as
            // having none.
            if (labels == null || !labels.Any() || labels.All(mil => mil.Images?.GetImageUrl("mobile-app") == null))
            {
                View.Visibility = Android.Views.ViewStates.Gone;
                return;
            }

            View.Visibility = Android.Views.ViewStates.Visible;

            // Once one label has an image, the whole list is bound, including labels without
            // images: for label A without an image and label B with one, both are shown.
            View.ItemsSource = labels;
        }
    }
}
