/*
 * Shows menu option groups in a RecyclerView as read-only rows by flattening them into one list:
 * an optional header layout id, each group's description, display-group names, visible options and
 * an optional footer layout id. SetItemsSource builds that list and hands it to the base adapter.
 * GetItemViewType then derives a layout type from each row's position and content, and
 * InflateViewForHolder maps that type to a layout. Header and footer rows are recognized only by
 * being first or last while their layout id is set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;
using AppCore.Extensions;
using AppCore.ViewModels.Adapters;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.DroidResources;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using ResX = AppCoreUI.DroidResources.Resource;

namespace AppCoreUI.Droid.Adapters
{
    public class NonOrderingOptionGroupRecyclerAdapter : OptionGroupRecyclerAdapterBase 
    {
        /// <summary>
        /// View type codes returned by GetItemViewType and switched on in InflateViewForHolder;
        /// only their distinctness matters here.
        /// </summary>
        private const int LAYOUT_TYPE_HEADER = 1;
        private const int LAYOUT_TYPE_OPTION = 2;
        private const int LAYOUT_TYPE_SECTION_HEADER = 3;
        private const int LAYOUT_TYPE_FOOTER = 4;

        /// <summary>
        /// Optional layouts for a row above and below all groups. When null, the row is left out of
        /// the list and the position checks that look for it are skipped.
        /// </summary>
        private readonly int? _headerLayoutId;
        private readonly int? _footerLayoutId;

        public NonOrderingOptionGroupRecyclerAdapter(IMvxAndroidBindingContext bindingContext,
            int? headerLayoutId = null,
            int? footerLayoutId = null)
            : base(bindingContext)
        {
            _headerLayoutId = headerLayoutId;
            _footerLayoutId = footerLayoutId;
        }

        protected override void SetItemsSource(IEnumerable value)
        {
            // A null value passes this cast and becomes an empty sequence below. A value that is
            // not a sequence of IMenuOptionGroup throws InvalidCastException.
            var sections = (IEnumerable<IMenuOptionGroup>)value;

            var flattenedList = new List<object>();
            if (_headerLayoutId.HasValue)
            {
                // The layout id itself is the header row's item; GetItemViewType recognizes the
                // header by position 0, not by this value.
                flattenedList.Add(_headerLayoutId.Value);
            }

            var items = sections ?? Enumerable.Empty<IMenuOptionGroup>();
            foreach (var group in items)
            {
                // The description string becomes a section-header row, because GetItemViewType
                // gives that type to every row that is not an IMenuOption and is not the header or
                // footer.
                flattenedList.Add(group.Description);

                // Hidden options are dropped before grouping, so a group with no visible options
                // still shows its description row but nothing under it. Example: visible option A
                // with no display group and B, C in "Sauces" give the rows description, A,
                // "Sauces", B, C if the grouping yields the blank-key group first.
                var groupedOptions = group.Options
                    .Where(option => option.IsVisible)
                    .GroupWithEmptyKeysFirst(o => o.DisplayGroupName);
                foreach (var grouping in groupedOptions)
                {
                    // Blank or whitespace keys get no name row, so their options follow the
                    // previous row directly.
                    if (!string.IsNullOrWhiteSpace(grouping.Key))
                    {
                        flattenedList.Add(grouping.Key);
                    }

                    flattenedList.AddRange(grouping);
                }
            }

            if (_footerLayoutId.HasValue)
            {
                flattenedList.Add(_footerLayoutId.Value);
            }

            base.SetItemsSource(flattenedList);
        }

        public override int GetItemViewType(int position)
        {
            if (position == 0 && _headerLayoutId.HasValue) {
                return LAYOUT_TYPE_HEADER;
            }

            // With header and footer set and no groups, ItemCount is 2 and position 1 is the
            // footer.
            if (position == ItemCount - 1 && _footerLayoutId.HasValue) {
                return LAYOUT_TYPE_FOOTER;
            }

            if (GetItem(position) is IMenuOption) {
                return LAYOUT_TYPE_OPTION;
            }

            return LAYOUT_TYPE_SECTION_HEADER;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            SetOptionDivider(holder, position, LAYOUT_TYPE_SECTION_HEADER, LAYOUT_TYPE_FOOTER);
        }

        protected override View InflateViewForHolder(ViewGroup parent, int viewType, IMvxAndroidBindingContext bindingContext)
        {
            switch (viewType)
            {
                case LAYOUT_TYPE_HEADER:
                    // The header uses the adapter's BindingContext while the other layouts use the
                    // bindingContext passed in. Value is not null here because the header type is
                    // only returned when the id is set.
                    return BindingContext.BindingInflate(_headerLayoutId.Value, parent, false);
                case LAYOUT_TYPE_OPTION:
                    return bindingContext.BindingInflate(ResX.Layout.Vendor_OptionGroup_NonOrderingOptionItem, parent, false);
                case LAYOUT_TYPE_SECTION_HEADER:
                    return bindingContext.BindingInflate(ResX.Layout.Vendor_OptionGroup_Header, parent, false);
                case LAYOUT_TYPE_FOOTER:
                    return bindingContext.BindingInflate(_footerLayoutId.Value, parent, false);
                default:
                    // Type codes not listed above fall back to the base inflation.
                    return base.InflateViewForHolder(parent, viewType, bindingContext);
            }
        }
    }
}
