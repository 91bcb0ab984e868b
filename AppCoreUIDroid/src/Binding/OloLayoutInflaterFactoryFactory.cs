/*
 * Hands MvvmCross a new OloBindingLayoutInflaterFactory for each binding source, so every
 * inflation uses the custom view setup.
 */
using MvvmCross.Platforms.Android.Binding.Binders;

namespace AppCoreUI.Droid.Binding
{
    public class OloLayoutInflaterFactoryFactory : IMvxLayoutInflaterHolderFactoryFactory
    {
        public IMvxLayoutInflaterHolderFactory Create(object bindingSource)
        {
            return new OloBindingLayoutInflaterFactory(bindingSource);
        }
    }
}
