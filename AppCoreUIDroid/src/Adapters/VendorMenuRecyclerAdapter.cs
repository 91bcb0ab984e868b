/*
 * Drives a RecyclerView of vendor menu entries, wrapping the bound items with an optional leading
 * header and a trailing footer. SetItemsSource builds the wrapped list, and GetItemViewType
 * classifies each position by its index. OnCreateViewHolder and InflateViewForHolder turn each
 * view type into its holder and layout. SpanSizeForPosition gives the header and footer
 * MaxColumnCount columns, which is derived from the screen width, and gives regular entries one
 * column. Vendor must be set before the items source, or no header item is inserted.
 */
using System.Collections;
using System.Collections.Generic;
using MvvmCross.Binding.Extensions;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Android.Support.V7.Widget;
using Android.Views;
using AppCoreUI.DroidResources;
using AppCoreUI.Droid.Extensions;
using MibeRex.Entities;

using AndroidResource = Android.Resource;
using Android.Graphics;

namespace AppCoreUI.Droid.Adapters
{
	public class VendorMenuRecyclerAdapter : MvxRecyclerAdapter, ISpannableAdapter
	{
        /// <summary>
        /// These are the view type ids returned by GetItemViewType and checked when holders are
        /// created and inflated.
        /// </summary>
        const int LayoutTypeRegular = 1;
        const int LayoutTypeFooter = 2;
        const int LayoutTypeHeader = 3;
        const int SingleColumnSpan = 1; 

        readonly Color _backgroundColor;

        public VendorMenuRecyclerAdapter(IMvxAndroidBindingContext bindingContext, Color backgroundColor) : base(bindingContext)
		{
			_backgroundColor = backgroundColor;
		}

		public Restaurant Vendor { get; set; }

		/// <summary>
		/// The Vendor object becomes the header item only when its customer-facing message is not
		/// blank.
		/// </summary>
		public bool HasHeader => !string.IsNullOrWhiteSpace(Vendor?.CustomerFacingMessage);


		public override int GetItemViewType(int position)
		{
			if (HasHeader && position == 0)
			{
				return LayoutTypeHeader;
			}

			// The last position is treated as the footer because SetItemsSource appends one
			// placeholder after the items.
			var lastItemIndex = ItemCount - 1;
			if (position == lastItemIndex)
			{
				return LayoutTypeFooter;
			}

			return LayoutTypeRegular;
		}

	    protected override void SetItemsSource(IEnumerable value)
	    {
		    // Null or empty sources pass through unchanged, so neither a header nor a footer is
		    // added.
		    if (value == null || value.Count() == 0)
		    {
			    base.SetItemsSource(value);
			    return;
		    }

		    List<object> items = new List<object>();
		    if (HasHeader)
		    {
			    items.Add(Vendor);
		    }

		    foreach (var item in value)
		    {
			    items.Add(item);
		    }

		    // The layout id is added as an item only to fill the final footer position.
		    items.Add(Resource.Layout.EmptyFooter);

		    base.SetItemsSource(items);
	    }

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			if (viewType == LayoutTypeHeader)
			{
				// Header and footer holders each get a new binding context built on the adapter's
				// inflater holder.
				var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
				return new HeaderViewHolder(
					InflateViewForHolder(parent, viewType, bindingContext),
					bindingContext
				);
			}

			if (viewType == LayoutTypeFooter)
			{
				var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
				return new FooterViewHolder(
					InflateViewForHolder(parent, viewType, bindingContext),
					bindingContext
				);
			}
			

			return base.OnCreateViewHolder(parent, viewType);
		}

	    protected override View InflateViewForHolder(ViewGroup parent, int viewType,
		    IMvxAndroidBindingContext bindingContext)
	    {
		    if (viewType == LayoutTypeHeader)
		    {
				return bindingContext.BindingInflate(Resource.Layout.Vendor_VendorMenu_CustomerFacingMessage_Item, parent, false);
		    }
			if (viewType == LayoutTypeFooter)
			{
				return bindingContext.BindingInflate(Resource.Layout.EmptyFooter, parent, false);
		    }

		    // Regular entries are inflated from the adapter's item template.
		    return bindingContext.BindingInflate(ItemTemplateId, parent, false);
	    }

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			base.OnBindViewHolder(holder, position);

			// Regular entry templates must contain a view with the Category id, because the lookup
			// result is used without a null check.
			if (GetItemViewType(position) == LayoutTypeRegular)
			{
				holder.ItemView.FindViewById(Resource.Id.Category).AddPressedBackgroundState((int)_backgroundColor);
			}
		}

		public int MaxColumnCount
		{
			get
			{
				var resources = Android.App.Application.Context.Resources;
				// Example: 1080 px at density 3 gives 360 − 30 = 330 dip, and min(165, 192) = 165,
				// so there are 2 columns. 1920 px at density 2 gives 930 dip, and min(465, 192) =
				// 192, so 930 / 192 = 4 columns.
				var displayableWidthDip = (int)((resources.DisplayMetrics.WidthPixels) / resources.DisplayMetrics.Density) - 30;
				var maxItemWidthDip = System.Math.Min(displayableWidthDip / 2, 192);
				return displayableWidthDip / maxItemWidthDip;
			}
		}

		public int SpanSizeForPosition(int position)
		{
			var viewType = GetItemViewType(position);

			// The header and footer span MaxColumnCount columns, while every other position spans
			// one column.
			if (viewType == LayoutTypeHeader || viewType == LayoutTypeFooter)
			{
				return MaxColumnCount;
			}

			return SingleColumnSpan;
		}

		/// <summary>
		/// Both holder types override attach and detach with empty bodies, so the base handling is
		/// skipped for header and footer rows.
		/// </summary>
		class FooterViewHolder : MvxRecyclerViewHolder
		{
			public FooterViewHolder(View view, IMvxAndroidBindingContext bindingContext) : base(view, bindingContext)
			{
			}

			public override void OnAttachedToWindow() { }
			public override void OnDetachedFromWindow() { }
		}

		class HeaderViewHolder : MvxRecyclerViewHolder
		{
			public HeaderViewHolder(View view, IMvxAndroidBindingContext bindingContext) : base(view, bindingContext)
			{
			}

			public override void OnAttachedToWindow() { }
			public override void OnDetachedFromWindow() { }
		}
	}
}
