/*
 * Shows a list of Product items in an MvvmCross Android list. The incoming items source is copied
 * into a list of objects before the base adapter gets it. Every row is inflated from one fixed
 * product-item layout, and its click is routed to a ViewClicked handler.
 */
using System.Windows.Input;
using Android.Content;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using AppCore;
using System.Linq;
using MvvmCross.Platforms.Android.Binding.Views;
using AppCoreUI.DroidResources;
using System.Collections;
using System.Collections.Generic;
using MibeRex.Entities;

namespace AppCoreUI.Droid.Adapters
{
    [Preserve(AllMembers = true)]
    public partial class CategoryListAdapter : MvxAdapter
    {
        private readonly ICommand _itemClickCommand;
        public CategoryListAdapter(Context context, IMvxAndroidBindingContext bindingContext, ICommand itemClickCommand, int? attributeIconHeight) :
            base(context, bindingContext)
        {
            _itemClickCommand = itemClickCommand;
        }

        protected override void SetItemsSource(IEnumerable value)
        {
            // A null source becomes an empty list. A non-null source that is not an
            // IEnumerable<Product> makes this cast throw.
            var products = (IEnumerable<Product>)value ?? Enumerable.Empty<Product>();
            var menuModified = new List<object>();
            menuModified.AddRange(products);
            base.SetItemsSource(menuModified);
        }

        protected override Android.Views.View GetBindableView(Android.Views.View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            var view = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.Vendor_Category_ProductItem);
            // The templateId argument is ignored. Removing the handler before adding it keeps a
            // recycled convertView from collecting one more ViewClicked handler each time it is
            // reused.
            view.Click -= ViewClicked;
            view.Click += ViewClicked;
            return view;
        }
    }
}
