/*
 * Lists selectable menu options grouped under optional headers, with a last footer item, and
 * toggles an option when its row is clicked. The adapter is made in OnCreate, attached with click
 * and bind handlers in OnViewCreated, filled by SetOptions after loading, and unhooked in
 * OnDestroyView. LayoutForPosition picks each row's layout. The footer layout depends on whether
 * the view model has disclaimers.
 */
using AppCore;
using AppCore.Annotations;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Vendor;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using AppCore.ViewModels.Base;
using System.Collections.Generic;
using System.Linq;
using AppCoreUI.Droid.Adapters;
using AppCoreUI.Droid.Configuration;
using AppCoreUI.DroidResources;
using MvvmCross.Commands;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MibeRex.Entities;

namespace AppCoreUI.Droid.Views.Vendor
{
    [HideBasket]
    public class SelectableOptionsView : FragmentBase<SelectableOptionsViewModel>, ILayoutMapper
    {
        /// <summary>
        /// Footer layout for the last item. SetOptions switches it to _disclaimerFooter when
        /// disclaimers exist, and nothing in this class switches it back.
        /// </summary>
        private int _footerLayoutId = Resource.Layout.EmptyFooter;
        private int _disclaimerFooter = Resource.Layout.Vendor_LegendAndDisclaimers;

        private SimpleRecyclerAdapter _optionListAdapter;
        private MvxRecyclerView _optionsList;

        protected override int LayoutId => Resource.Layout.Vendor_SelectableOptions;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _optionListAdapter = new SimpleRecyclerAdapter(BindingContext, this);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            Title = GetLanguage("SelectableOptions_Title");
            _optionsList = view.FindViewById<MvxRecyclerView>(Resource.Id.SelectableOptions);
            _optionsList.Adapter = _optionListAdapter;
            if (_optionsList.GetLayoutManager() == null)
            {
                _optionsList.SetLayoutManager(new LinearLayoutManager(Activity));
            }

            _optionListAdapter.OnViewClicked += OnAdapterViewClicked;
            _optionListAdapter.OnViewDataBound += OnAdapterViewDataBound;
        }

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();
            // A new layout manager replaces whatever OnViewCreated set, before items are assigned.
            _optionsList.SetLayoutManager(new LinearLayoutManager(Activity));
            SetOptions();
            AddFocusCommand(Resource.Id.Continue, 500, ViewModel.ContinueCommand);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _optionListAdapter.OnViewClicked -= OnAdapterViewClicked;
            _optionListAdapter.OnViewDataBound -= OnAdapterViewDataBound;
        }

        /// <summary>
        /// The last index always maps to the footer, though its data is the view model. Header
        /// entries map to the header layout and the rest to option rows. SetOptions runs first, so
        /// the footer choice already reflects the disclaimers.
        /// </summary>
        public int LayoutForPosition(int position)
        {
            if (position == _optionListAdapter.ItemCount - 1)
                return _footerLayoutId;

            if (_optionListAdapter.GetItem(position) is HeaderItem)
                return Resource.Layout.Vendor_OptionGroup_Header;

            return Resource.Layout.Vendor_OptionGroup_SelectableOptionItem;
        }

        /// <summary>
        /// Only rows whose data is an IMenuOption react. The toggle runs, and is awaited, only if
        /// the command is an async command of IMenuOption. Any other command type makes a click do
        /// nothing.
        /// </summary>
        private async void OnAdapterViewClicked(object sender, SimpleRecyclerAdapter.RecyclerViewEventArgs e)
        {
            if (!(e.Data is IMenuOption option))
                return;

            if (ViewModel.ToggleOptionCommand is IMvxAsyncCommand<IMenuOption> asyncCommand) await asyncCommand.ExecuteAsync(option);
        }

        private void OnAdapterViewDataBound(object sender, SimpleRecyclerAdapter.RecyclerViewEventArgs e)
        {
            var layout = LayoutForPosition(e.Position);
        }

        private void SetOptions()
        {
            // Chosen before the list is assigned, so the last row binds with the disclaimer footer
            // from the start.
            if (ViewModel.Disclaimers != null && ViewModel.Disclaimers.Any())
                _footerLayoutId = _disclaimerFooter;

            // A HeaderItem for each non-blank group key, then that group's options, then the view
            // model last as the footer item.
            var options = new List<object>();
            foreach (var groupGrouping in ViewModel.Options)
            {
                if (!string.IsNullOrWhiteSpace(groupGrouping.Key))
                    options.Add(new HeaderItem(groupGrouping.Key));

                options.AddRange(groupGrouping);
            }

            options.Add(ViewModel);
            _optionsList.ItemsSource = options;
        }
    }
}
