/*
 * Lists one category's products in a recycler, followed by a single footer row. The footer is an
 * empty layout unless the view model has disclaimers, in which case it is the
 * legend-and-disclaimers layout that OnAdapterViewDataBound fills. The fragment is its own
 * ILayoutMapper, giving every position but the last the product layout. Clicking a Product row
 * runs SelectProductCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using AppCore.ViewModels.Vendor;
using AppCoreUI.Droid.Adapters;
using AppCoreUI.Droid.Decorators;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.DroidResources;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MibeRex.Entities;

namespace AppCoreUI.Droid.Views.Vendor
{
    public class CategoryView : FragmentBase, ILayoutMapper
    {
		/// <summary>
		/// Starts as the empty footer. SetupCategories may switch it to the disclaimer footer, and
		/// nothing switches it back.
		/// </summary>
		int _footerLayoutId = Resource.Layout.EmptyFooter;
        int _disclaimerFooter = Resource.Layout.Vendor_LegendAndDisclaimers;

		private MvxRecyclerView _categoryList;
		private SimpleRecyclerAdapter _adapter;
        
        protected override int LayoutId => Resource.Layout.Vendor_Category;

        public override void OnCreate(Bundle savedInstanceState)
		{
            base.OnCreate(savedInstanceState);
            _adapter = new SimpleRecyclerAdapter((IMvxAndroidBindingContext)BindingContext, this);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
            base.OnViewCreated(view, savedInstanceState);

            _categoryList = view.FindViewById<MvxRecyclerView>(Resource.Id.CategoryList);
			_categoryList.SetItemAnimator(new DefaultItemAnimator { SupportsChangeAnimations = true });
            _categoryList.AddItemDecoration(new DividerItemDecoration(Activity));

			// Tells RecyclerView that adapter changes do not alter the list's own size.
			_categoryList.HasFixedSize = true;
			_categoryList.Adapter = _adapter;

            if (_categoryList.GetLayoutManager() == null) _categoryList.SetLayoutManager(new LinearLayoutManager(Activity));
			
			_adapter.OnViewClicked += OnAdapterViewClicked;
			_adapter.OnViewDataBound += OnAdapterViewDataBound;
        }

		protected override void OnLoadingComplete()
		{
			base.OnLoadingComplete();

			// The title and rows are only set once loading completes.
			Title = ViewModel.Category.Name;

            _categoryList.SetLayoutManager(new LinearLayoutManager(Activity));
			SetupCategories();
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			// Forces a generation 0–1 collection, then detaches the adapter handlers added in
			// OnViewCreated.
			GC.Collect(1, GCCollectionMode.Forced);
			
			_adapter.OnViewClicked -= OnAdapterViewClicked;
			_adapter.OnViewDataBound -= OnAdapterViewDataBound;
		}

		public int LayoutForPosition(int position)
		{
			// Only the last position gets the footer. For example, three products plus a footer
			// give ItemCount 4: position 3 is the footer, and positions 0–2 use the product
			// layout.
			return position == _adapter.ItemCount - 1 ? _footerLayoutId : Resource.Layout.Vendor_Category_ProductItem;
        }

		public CategoryViewModel ViewModel => (CategoryViewModel)base.ViewModel;

		private async void OnAdapterViewClicked(object sender, SimpleRecyclerAdapter.RecyclerViewEventArgs e)
		{
			// The footer's int entry is ignored; only Product data runs the command.
			if (e.Data is Product product) await ViewModel.SelectProductCommand.ExecuteAsync(product);
        }

		private void OnAdapterViewDataBound(object sender, SimpleRecyclerAdapter.RecyclerViewEventArgs e)
		{
			// This only matches the last row, and only when disclaimers switched the footer
			// layout.
			if (LayoutForPosition(e.Position) == _disclaimerFooter)
			{
				(e.View as LinearLayout).SetLegendAndDisclaimers(ViewModel.HasDisclaimers,
                                                                 ViewModel.Configuration.ShowLegend,
                                                                 ViewModel.Disclaimers,
                                                                 GetLanguage("Disclaimer_Header_Label"));
				return;
			}
		}

		private void SetupCategories()
		{
			// Null or empty disclaimers keep the empty footer.
			if (ViewModel.Disclaimers != null && ViewModel.Disclaimers.Any()) _footerLayoutId = _disclaimerFooter;

			var list = new List<object>();
			list.AddRange(ViewModel.Category.Products);
			// The footer row is represented by its layout id, stored as an int entry.
			list.Add(_footerLayoutId);//footer
			
			_categoryList.ItemsSource = list;
        }
	}
}
