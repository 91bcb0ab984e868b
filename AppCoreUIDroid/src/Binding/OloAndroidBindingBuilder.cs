/*
 * Customises the MvvmCross Android binding setup. It installs a layout inflater factory that adds
 * style-driven steps to every inflated view. It registers three named value combiners that binding
 * expressions can use. It makes ItemsSource the default bound property of OloTableLayout.
 */
using AppCore;
using AppCore.Converters;

using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Combiners;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.Binders;

using AppCoreUI.Droid.Views;

namespace AppCoreUI.Droid.Binding
{
    public class OloAndroidBindingBuilder : MvxAndroidBindingBuilder
    {
        protected override IMvxLayoutInflaterHolderFactoryFactory CreateLayoutInflaterFactoryFactory()
        {
            return new OloLayoutInflaterFactoryFactory();
        }

        protected override void FillValueCombiners(IMvxValueCombinerRegistry registry)
        {
            // The base registrations run first, so AddOrOverwrite replaces any built-in combiner
            // that has the same name.
            base.FillValueCombiners(registry);
            registry.AddOrOverwrite("DeliveryModeDescription", new DeliveryModeDescriptionValueCombiner());
            registry.AddOrOverwrite("ManualFireInstructions", new ManualFireInstructionsValueCombiner());
            registry.AddOrOverwrite("OrderStatus", new OrderStatusValueCombiner());
        }

        protected override void FillDefaultBindingNames(IMvxBindingNameRegistry registry)
        {
            base.FillDefaultBindingNames(registry);
            // With this default, a binding on an OloTableLayout that names no target property
            // binds ItemsSource.
            registry.AddOrOverwrite(typeof(OloTableLayout), "ItemsSource");
        }
    }
}
