/*
 * Shows menu option groups in a RecyclerView as selectable rows laid out in up to two grid
 * columns. SetItemsSource flattens the groups into one list of header id, per-section header
 * items, grouping names, DisplayTypeOption wrappers and custom fields. It also records each
 * option's id and row index so NotifyOptionChanged can refresh one row. GetItemViewType derives a
 * layout type from each row's position, content and section display style; OnCreateViewHolder
 * inflates that layout and picks a holder class, and SpanSizeForPosition tells the grid how many
 * columns the row fills. The holders route row, edit and button clicks back to the adapter's
 * commands and event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.ViewModels.Adapters;
using AppCoreUI.Droid.Controls;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.DroidResources;
using MvvmCross.Commands;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.ViewModels;
using MvvmCross.Localization;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Plugin.Messenger;
using ResX = AppCoreUI.DroidResources.Resource;

namespace AppCoreUI.Droid.Adapters
{
    public class OptionGroupRecyclerAdapter : OptionGroupRecyclerAdapterBase, ISpannableAdapter
    {
        /// <summary>
        /// The grid has two columns: full-width rows span both, and grid-styled options take one.
        /// </summary>
        private const int MaximumColumnCount = 2;
        private const int SingleColumnSpan = 1;

        /// <summary>
        /// View type codes shared by GetItemViewType, OnCreateViewHolder and InflateViewForHolder;
        /// the values only need to be distinct.
        /// </summary>
        private const int LayoutTypeHeader = 1;
        private const int LayoutTypeFooter = 2;
        private const int LayoutTypeSelectableOption = 3;
        private const int LayoutTypeSelectableOptionTextGrid = 4;
        private const int LayoutTypeSelectableOptionImageGrid = 5;
        private const int LayoutTypeSelectableOptionGroup = 6;
        private const int LayoutTypeCustomField = 7;
        private const int LayoutTypeSectionHeader = 8;
        private const int LayoutTypeSelectableOptionInlineTwoItems = 9;
        private const int LayoutTypeSelectableOptionInlineThreeItems = 10;

        private readonly int? _headerLayoutId;
        private readonly int? _footerLayoutId;
        private readonly IMvxLanguageBinder _language;

        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Maps an option id to its row index in the flattened list. It is rebuilt on every
        /// SetItemsSource and is null until the first call.
        /// </summary>
        private Dictionary<long, int> _optionIdIndices;

        /// <summary>
        /// Raised with the header row's Incrementer as sender and the value it asks for; see
        /// HeaderViewHolder.
        /// </summary>
        public event EventHandler<int> IncrementerValueChangeRequested;

        public OptionGroupRecyclerAdapter(
            IMvxAndroidBindingContext bindingContext,
            int? headerLayoutId = null,
            int? footerLayoutId = null)
            : base(bindingContext)
        {
            _headerLayoutId = headerLayoutId;
            _footerLayoutId = footerLayoutId;

            _language = MvvmCross.Mvx.Resolve<IMvxLanguageBinder>();
            _messenger = MvvmCross.Mvx.Resolve<IMvxMessenger>();
        }

        public int? SpecialInstructionsMaxLength { get; set; }

        public override long GetItemId(int position)
        {
            // The row index doubles as the id, so an id names a position rather than an item and
            // changes whenever rows shift.
            return position;
        }

        protected override void SetItemsSource(IEnumerable value)
        {
            var flattenedList = new List<object>();
            // A new map per call keeps indices from a previous list from surviving into the new
            // one.
            _optionIdIndices = new Dictionary<long, int>();

            if (HasHeader)
            {
                // Added directly, bypassing AddItemToSourceList, since the header is never an
                // option. The boxed layout id is the item, and GetItemViewType finds it by
                // position 0.
                flattenedList.Add(_headerLayoutId);
            }

            var sections = (IEnumerable<IMenuOptionGroup>)value;
            foreach (var section in sections ?? Enumerable.Empty<IMenuOptionGroup>())
            {
                var style = section.GetDisplayStyle();
                // Each section starts with a HeaderItem row wrapping the section.
                AddItemToSourceList(flattenedList, new HeaderItem(section));

                // A section with choice quantities becomes a single row wrapping the group itself,
                // which GetItemViewType shows as a selectable option group. The continue skips its
                // options and custom fields, so no option index is recorded and
                // NotifyOptionChanged cannot refresh that row.
                if (section.SupportsChoiceQuantities)
                {
                    AddItemToSourceList(flattenedList, new DisplayTypeOption(section, style));
                    continue;
                }

                // Hidden options get no row. A non-blank grouping name becomes its own
                // section-header row ahead of that grouping's options.
                var groupedOptions = section.Options
                    .Where(option => option.IsVisible)
                    .GroupWithEmptyKeysFirst(o => o.DisplayGroupName);
                foreach (var grouping in groupedOptions)
                {
                    if (!string.IsNullOrWhiteSpace(grouping.Key))
                    {
                        AddItemToSourceList(flattenedList, grouping.Key);
                    }

                    // Each option is wrapped with its section's style so GetItemViewType and
                    // SpanSizeForPosition can choose its layout and width without looking up the
                    // section.
                    var options = grouping.Select(menuOption => new DisplayTypeOption(menuOption, style));
                    foreach (var option in options)
                    {
                        // Passing the wrapped option records its id at the row index it is about
                        // to take.
                        AddItemToSourceList(flattenedList, option, option.Item as IMenuOption);
                    }
                }

                // Custom fields come from all options of the section, hidden ones included, and
                // follow all option rows. An option with null Fields adds none.
                var customFields = section.Options
                    .SelectMany(option => option.Fields ?? new List<BindableOptionCustomField>());
                foreach (var field in customFields)
                {
                    AddItemToSourceList(flattenedList, field);
                }
            }

            if (HasFooter)
            {
                AddItemToSourceList(flattenedList, _footerLayoutId);
            }

            base.SetItemsSource(flattenedList);
        }

        /// <summary>
        /// The index stored is the list count before the add, which is exactly where the item
        /// lands. Example: with a header at 0 and the first section's HeaderItem at 1, the first
        /// option goes to 2, so its id maps to 2. Dictionary.Add throws ArgumentException if the
        /// same option id appears twice in one list.
        /// </summary>
        private void AddItemToSourceList(List<object> flattenedList, object item, IMenuOption bindableOption = null)
        {
            if (bindableOption != null)
            {
                _optionIdIndices.Add(bindableOption.Id, flattenedList.Count);
            }
            flattenedList.Add(item);
        }

        public override int GetItemViewType(int position)
        {
            // Header and footer are checked first, by position, because their items are bare
            // layout ids.
            var lastItemPosition = ItemCount - 1;
            if (position == 0 && HasHeader)
            {
                return LayoutTypeHeader;
            }

            if (position == lastItemPosition && HasFooter)
            {
                return LayoutTypeFooter;
            }

            var content = GetItem(position);
            if (content is BindableOptionCustomField)
            {
                return LayoutTypeCustomField;
            }

            var option = content as DisplayTypeOption;
            // Grouping names and any other item that is not a wrapper around an option or option
            // group fall here and get the section-header layout.
            if (option == null || !(option.Item is IMenuOption || option.Item is IMenuOptionGroup))
            {
                return LayoutTypeSectionHeader;
            }

            if (option.Item is IMenuOptionGroup)
            {
                return LayoutTypeSelectableOptionGroup;
            }

            // Inline options take precedence over the section style, so they never use the grid
            // layouts, even in a grid-styled section.
            if (option.Item is IMenuOptionInline inlineOption)
            {
                if (inlineOption.HasThirdOption)
                {
                    return LayoutTypeSelectableOptionInlineThreeItems;
                }

                return LayoutTypeSelectableOptionInlineTwoItems;
            }

            // SingleColumn and any style not listed use the list layout.
            switch (option.Style)
            {
                case DisplayStyle.SingleColumn:
                default:
                    return LayoutTypeSelectableOption;
                case DisplayStyle.TwoColumnWithTextGrid:
                    return LayoutTypeSelectableOptionTextGrid;
                case DisplayStyle.TwoColumnWithImageGrid:
                    return LayoutTypeSelectableOptionImageGrid;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Each holder gets its own binding context on the parent's Context, sharing the
            // adapter's layout inflater holder.
            var bindingContext = new MvxAndroidBindingContext(parent.Context,
                BindingContext.LayoutInflaterHolder);

            // Only option and option-group rows react to a tap; header, footer, section-header and
            // custom-field rows do not.
            var clickable = viewType == LayoutTypeSelectableOption ||
                viewType == LayoutTypeSelectableOptionGroup ||
                viewType == LayoutTypeSelectableOptionInlineTwoItems ||
                viewType == LayoutTypeSelectableOptionInlineThreeItems ||
                viewType == LayoutTypeSelectableOptionTextGrid ||
                viewType == LayoutTypeSelectableOptionImageGrid;

            var view = InflateViewForHolder(parent, viewType, bindingContext);

            if (viewType == LayoutTypeSelectableOptionInlineTwoItems ||
                viewType == LayoutTypeSelectableOptionInlineThreeItems)
            {
                return new InlineViewHolder(view, bindingContext, this, clickable, _language);
            }
            
            if (viewType == LayoutTypeHeader)
            {
                return new HeaderViewHolder(view, bindingContext, this);
            }

            // Footer, section-header, custom-field and the remaining option rows all share this
            // holder. The view type decides whether the sub-options description click is wired.
            return new ViewHolder(view, bindingContext, this, clickable, viewType);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            if (holder is ViewHolder viewHolder)
            {
                // Re-measures the holder's wrapped text views after rebinding, so a recycled row's
                // size follows its newly bound content.
                viewHolder.RequestLayout();
            }

            SetOptionDivider(holder, position, LayoutTypeSectionHeader, LayoutTypeFooter);
        }
        #region Layout

        protected override View InflateViewForHolder(ViewGroup parent, int viewType, IMvxAndroidBindingContext bindingContext)
        {
            switch (viewType)
            {
                case LayoutTypeHeader:
                    // Header and footer use the adapter's BindingContext instead of the per-holder
                    // one. Value holds because these types are only returned when the id is set.
                    return BindingContext.BindingInflate(_headerLayoutId.Value, parent, false);
                case LayoutTypeFooter:
                    return InflateFooterView(parent);
                case LayoutTypeSelectableOption:
                    return bindingContext.BindingInflate(ResX.Layout.Vendor_OptionGroup_SelectableOptionItem_List, parent, false);
                case LayoutTypeSelectableOptionTextGrid:
                    return bindingContext.BindingInflate(ResX.Layout.Vendor_OptionGroup_SelectableOptionItem_TextGrid, parent, false);
                case LayoutTypeSelectableOptionImageGrid:
                    return InflateImageGridView(parent, bindingContext);
                case LayoutTypeSelectableOptionGroup:
                    return bindingContext.BindingInflate(ResX.Layout.Vendor_OptionGroup_SelectableOptionGroupItem, parent, false);
                case LayoutTypeCustomField:
                    return bindingContext.BindingInflate(ResX.Layout.Vendor_OptionGroup_CustomFieldItem, parent, false);
                case LayoutTypeSectionHeader:
                    return bindingContext.BindingInflate(ResX.Layout.Vendor_OptionGroup_Header, parent, false);
                case LayoutTypeSelectableOptionInlineTwoItems:
                // Both inline counts share one layout, and InlineViewHolder looks up all three
                // buttons in it.
                case LayoutTypeSelectableOptionInlineThreeItems:
                    return bindingContext.BindingInflate(ResX.Layout.Vendor_OptionGroup_SelectableOptionItem_Inline_List, parent, false);
                default:
                    return base.InflateViewForHolder(parent, viewType, bindingContext);
            }
        }

        private View InflateFooterView(ViewGroup parent) => BindingContext.BindingInflate(_footerLayoutId.Value, parent, false);

        private static View InflateImageGridView(ViewGroup parent, IMvxAndroidBindingContext bindingContext)
        {
            var result = bindingContext.BindingInflate(ResX.Layout.Vendor_OptionGroup_SelectableOptionItem_ImageGrid, parent, false);

            // The overlay gets the theme's body accent colour with 0.7 passed as alpha. A layout
            // without a SelectedOverlay view is returned unchanged.
            var color = result.Context.GetThemeColor(ResX.Attribute.olo_color_body_accent);
            var overlayImageView = result.FindViewById<Android.Widget.ImageView>(ResX.Id.SelectedOverlay);
            if (overlayImageView == null)
            {
                return result;
            }

            overlayImageView.SetBackgroundColor(new Android.Graphics.Color(((int)color).ColorWithAlpha((float)0.7)));
            return result;
        }
        #endregion
        #region Spanning
        public int MaxColumnCount => MaximumColumnCount;

        public int SpanSizeForPosition(int position)
        {
            var lastItemPosition = ItemCount - 1;
            // && binds tighter than ||, so this means the header at 0 or the footer at the last
            // position; both fill the full width.
            if (position == 0 && HasHeader || position == lastItemPosition && HasFooter)
            {
                return MaximumColumnCount;
            }

            // Only wrapped options with a two-column style take one column, putting two in a row.
            // Since only Style is checked, inline options in such a section also get one column,
            // while everything else spans both.
            var option = GetItem(position) as DisplayTypeOption;
            if (option != null)
            {
                if (option.Style == DisplayStyle.TwoColumnWithTextGrid ||
                    option.Style == DisplayStyle.TwoColumnWithImageGrid)
                {
                    return SingleColumnSpan;
                }
            }

            return MaximumColumnCount;
        }
        #endregion

        public bool HasHeader => _headerLayoutId != null;
        public bool HasFooter => _footerLayoutId != null;

        public void NotifyOptionChanged(long optionId)
        {
            // Does nothing before the first SetItemsSource or for an id with no row, such as a
            // hidden option or one in a choice-quantity section.
            if (_optionIdIndices != null && _optionIdIndices.TryGetValue(optionId, out int index))
            {
                NotifyItemChanged(index);
            }
        }

        public ICommand ItemClickCommand { get; set; }
        public ICommand ChoiceQuantityClickCommand { get; set; }
        public ICommand ItemEditCommand { get; set; }

        /// <summary>
        /// Pairs a row's item, either an option or a whole option group, with the display style of
        /// the section it came from.
        /// </summary>
        private class DisplayTypeOption
        {
            public DisplayTypeOption(IMvxNotifyPropertyChanged item, DisplayStyle style)
            {
                Item = item;
                Style = style;
            }

            public DisplayStyle Style { get; private set; }

            public IMvxNotifyPropertyChanged Item { get; private set; }
        }

        /// <summary>
        /// Holder for every row type except inline and the top header. Clicks go to the adapter's
        /// commands, chosen by the wrapped item's type.
        /// </summary>
        private class ViewHolder : MvxRecyclerViewHolder
        {
            private readonly OptionGroupRecyclerAdapter _adapter;
            private RelativeLayout _subOptionsDescription;
            private ImageView _imageButton;
            private List<View> _contentWrappedViews = new List<View>();
            /// <summary>
            /// Views that get RequestLayout on every bind; ids missing from a layout are skipped.
            /// </summary>
            private readonly int[] _contentWrappedViewIds = new int[]
                { ResX.Id.DisplayGroupOptionName, ResX.Id.OptionGroupDescription, ResX.Id.SectionHeader };

            public ViewHolder(View view, IMvxAndroidBindingContext bindingContext, OptionGroupRecyclerAdapter adapter, bool clickable, int viewType)
                : base(view, bindingContext)
            {
                _adapter = adapter;
                _subOptionsDescription = view.FindViewById<RelativeLayout>(ResX.Id.SubOptionsDescriptionLayout);
                _imageButton = view.FindViewById<ImageView>(ResX.Id.Edit);

                // Only the list layout wires this. It then needs both SubOptionsDescriptionLayout
                // and the Edit image present, since neither is null-checked here or in the
                // handler.
                if (viewType == LayoutTypeSelectableOption)
                {
                    _subOptionsDescription.Click += OnSubOptionsDescriptionClick;
                }

                if (clickable)
                {
                    view.Click += ViewClicked;
                }

                foreach (var viewId in _contentWrappedViewIds)
                {
                    var contentWrappedView = view.FindViewById(viewId);
                    if (contentWrappedView != null)
                    {
                        _contentWrappedViews.Add(contentWrappedView);
                    }
                }
            }

            public void RequestLayout()
            {
                foreach (var view in _contentWrappedViews)
                {
                    view.RequestLayout();
                }
            }

            /// <summary>
            /// When the Edit image is not gone, the tap edits the option through ItemEditCommand;
            /// otherwise it acts like a tap on the whole row. An async command gets the item cast
            /// to IMenuOption and is awaited, while any other command receives the raw item.
            /// </summary>
            async void OnSubOptionsDescriptionClick(object sender, EventArgs e)
            {
                var option = (DataContext as DisplayTypeOption)?.Item;

                if (_imageButton.Visibility != ViewStates.Gone)
                {
                    if (_adapter.ItemEditCommand is IMvxAsyncCommand<IMenuOption> editCmd)
                    {
                        await editCmd?.ExecuteAsync(option as IMenuOption);
                    }
                    else
                    {
                        _adapter.ItemEditCommand?.Execute(option);
                    }
                    return;
                }
                await OnViewClicked();
            }

            async Task OnViewClicked()
            {
                var option = (DataContext as DisplayTypeOption)?.Item;
                // An option row acts only when ItemClickCommand is set. Otherwise control reaches
                // the group check, where a choice-quantity row sends its group to
                // ChoiceQuantityClickCommand.
                if (option is IMenuOption menuOption && _adapter.ItemClickCommand != null)
                {
                    if (_adapter.ItemClickCommand is IMvxAsyncCommand<IMenuOption> clickCmd)
                    {
                        await clickCmd?.ExecuteAsync(menuOption);
                    }
                    else
                    {
                        _adapter.ItemClickCommand?.Execute(menuOption);
                    }
                }
                else if (option is IMenuOptionGroup menuOptionGroup)
                {
                    if (_adapter.ChoiceQuantityClickCommand is IMvxAsyncCommand<IMenuOptionGroup> clickCmd)
                    {
                        await clickCmd?.ExecuteAsync(menuOptionGroup);
                    }
                    else
                    {
                        _adapter.ChoiceQuantityClickCommand?.Execute(menuOptionGroup);
                    }
                }
            }

            async void ViewClicked(object sender, EventArgs eventArgs)
            {
                await OnViewClicked();
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Removing a handler that was never added has no effect in C#, so this also
                    // runs for rows that were not clickable.
                    if (ItemView != null)
                    {
                        ItemView.Click -= ViewClicked;
                    }

                    if (_subOptionsDescription != null)
                    {
                        _subOptionsDescription.Click -= OnSubOptionsDescriptionClick;
                    }
                }
                base.Dispose(disposing);
            }
        }
        /// <summary>
        /// Holder for inline two- and three-item rows. Each button announces its text and the
        /// localized selected word for accessibility when tapped, and a tap on the row runs
        /// ItemClickCommand.
        /// </summary>
        private class InlineViewHolder : MvxRecyclerViewHolder
        {
            private readonly string _adaSelected;

            private readonly Button _firstButton;
            private readonly Button _secondButton;
            private readonly Button _thirdButton;
            private readonly OptionGroupRecyclerAdapter _adapter;

            public InlineViewHolder(View view, IMvxAndroidBindingContext bindingContext, OptionGroupRecyclerAdapter adapter, bool clickable, IMvxLanguageBinder language)
                : base(view, bindingContext)
            {
                // Looked up once per holder and reused by every announcement.
                _adaSelected = language.GetText("Accessibility_Selected");

                _adapter = adapter;
                _firstButton = view.FindViewById<Button>(ResX.Id.FirstInlineButton);
                _secondButton = view.FindViewById<Button>(ResX.Id.SecondInlineButton);
                _thirdButton = view.FindViewById<Button>(ResX.Id.ThirdInlineButton);

                // All three buttons are subscribed without null checks, so the inline layout must
                // contain each of them, even for two-item rows.
                _firstButton.Click += Button_AnnounceSelectedOption_Click;
                _secondButton.Click += Button_AnnounceSelectedOption_Click;
                _thirdButton.Click += Button_AnnounceSelectedOption_Click;

                if (clickable)
                {
                    view.Click += ViewOnClick;
                }
            }

            async void ViewOnClick(object sender, EventArgs e)
            {
                var option = (DataContext as DisplayTypeOption)?.Item;

                if (option is IMenuOptionInline inlineOption)
                {
                    if (_adapter.ItemClickCommand is IMvxAsyncCommand<IMenuOption> clickCmd)
                    {
                        await clickCmd?.ExecuteAsync(inlineOption);
                    }
                    else
                    {
                        _adapter.ItemClickCommand?.Execute(option);
                    }

                    // This reads the selection state as the command left it.
                    if (inlineOption.IsSelected)
                    {
                        await inlineOption.SelectDefault();
                    }
                }
            }

            private void Button_AnnounceSelectedOption_Click(object sender, EventArgs e)
            {
                if (sender is Button button)
                {
                    // Announces the button text followed by the looked-up selected text, separated
                    // by a space.
                    button?.AnnounceForAccessibility($"{button.Text.ToString()} {_adaSelected}");
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (ItemView != null)
                    {
                        ItemView.Click -= ViewOnClick;
                    }

                    if (_firstButton != null)
                    {
                        _firstButton.Click -= Button_AnnounceSelectedOption_Click;
                    }

                    if (_secondButton != null)
                    {
                        _secondButton.Click -= Button_AnnounceSelectedOption_Click;
                    }

                    if (_thirdButton != null)
                    {
                        _thirdButton.Click -= Button_AnnounceSelectedOption_Click;
                    }
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Holder for the top header row. It forwards its optional Incrementer's requests to the
        /// adapter's IncrementerValueChangeRequested event.
        /// </summary>
        private class HeaderViewHolder : MvxRecyclerViewHolder
        {
            private readonly OptionGroupRecyclerAdapter _adapter;
            private Incrementer _incrementer;

            public HeaderViewHolder(View view, IMvxAndroidBindingContext bindingContext, OptionGroupRecyclerAdapter adapter)
                : base(view, bindingContext)
            {
                _adapter = adapter;
                _incrementer = view.FindViewById<Incrementer>(ResX.Id.Incrementer);
                if (_incrementer != null)
                {
                    _incrementer.ValueChangeRequested += OnIncrementerValueChangeRequested;
                }
            }

            private void OnIncrementerValueChangeRequested(object sender, int requestedValue)
            {
                // The incrementer is passed as sender; nothing happens if no handler is
                // subscribed.
                _adapter.IncrementerValueChangeRequested?.Invoke(_incrementer, requestedValue);
            }

            private void OnImageViewSet(object sender, EventArgs eargs)
            {
                _adapter.NotifyDataSetChanged();
            }

            protected override void Dispose(bool disposing)
            {
                // Unsubscribes whether or not disposing is true.
                if (_incrementer != null)
                {
                    _incrementer.ValueChangeRequested -= OnIncrementerValueChangeRequested;
                }

                base.Dispose(disposing);
            }
        }
    }
}
