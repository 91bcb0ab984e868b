/*
 * Base recycler adapter whose divider logic shows or hides an option row's divider depending on
 * the type of the row beneath it.
 */
using Android.Support.V7.Widget;
using Android.Views;
using AppCore.Extensions;
using AppCoreUI.DroidResources;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace AppCoreUI.Droid
{
	public class OptionGroupRecyclerAdapterBase : MvxRecyclerAdapter
	{
		public OptionGroupRecyclerAdapterBase(IMvxAndroidBindingContext bindingContext) : base(bindingContext)
		{

		}

		protected virtual void SetOptionDivider(RecyclerView.ViewHolder holder, int position, int layoutTypeSectionHeader, int layoutTypeFooter)
		{
			// hide divider for the option above the footer view
			// the option below will serve as its divider
            var belowItemPosition = position + 1;
			// Example: with 5 items, position 4 has no row below it and keeps its divider as it
			// was.
			if (ItemCount - 1 < belowItemPosition)
				return;

			var layout = holder.ItemView;
			var divider = layout.FindViewById<View>(Resource.Id.OptionDivider);

			if (divider == null)
				return;

			// Reset to visible first, since a recycled holder may still carry an earlier hidden
			// state.
			divider.Visibility = ViewStates.Visible;

			var layoutTypeBelow = GetItemViewType(belowItemPosition);
			if (layoutTypeBelow == layoutTypeSectionHeader)
				divider.Visibility = ViewStates.Invisible;

			else if (layoutTypeBelow == layoutTypeFooter)
			{
				// Footer rows carry their layout resource id as the item.
				var resourceId = GetItem(belowItemPosition) as int?;
				if (resourceId.HasValue && resourceId.Value == Resource.Layout.Vendor_Product_Footer)
				{
					var vendorProductFooter = layout.FindViewById<View>(Resource.Id.VendorProductFooter);
					// Under the vendor footer, the divider is hidden only while a
					// VendorProductFooter view inside this row is showing; an empty footer leaves
					// it visible, and any other footer hides it.
					if (vendorProductFooter != null && !vendorProductFooter.Visibility.In(ViewStates.Invisible, ViewStates.Gone))
						divider.Visibility = ViewStates.Invisible;
				}
				else if (resourceId.HasValue && resourceId.Value != Resource.Layout.EmptyFooter)
					divider.Visibility = ViewStates.Invisible;
			}
		}
	}
}
