/*
 * Lists the option groups nested under one chosen option in a recycler list. The adapter is made
 * once in OnCreate. Each time the view is created, the adapter is attached to the newly found list
 * and wired to the view model's commands. When loading completes, the title and the list's items
 * are filled from the view model.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using AppCore.Annotations;
using AppCore.ViewModels.Vendor;
using AppCoreUI.Droid.Adapters;
using AppCoreUI.DroidResources;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace AppCoreUI.Droid.Views.Vendor
{
    /// <summary>
    /// The option groups nested under one chosen option.
    /// </summary>
    [HideBasket]
    public class NestedOptionsView : FragmentBase<NestedOptionsViewModel>
    {
        private OptionGroupRecyclerAdapter _adapter;
        private MvxRecyclerView _optionGroupsList;

        protected override int LayoutId => Resource.Layout.Vendor_NestedOptions;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Made in OnCreate rather than OnViewCreated, so one adapter serves every view this
            // fragment creates; it takes the fragment's binding context cast to the Android
            // binding context type.
            _adapter = new OptionGroupRecyclerAdapter((IMvxAndroidBindingContext)BindingContext);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _optionGroupsList = view.FindViewById<MvxRecyclerView>(Resource.Id.OptionGroups);
            // A RecyclerView with no layout manager lays out no rows, so this must be set before
            // the list can show anything.
            _optionGroupsList.SetLayoutManager(new LinearLayoutManager(Activity));
            _optionGroupsList.Adapter = _adapter;

            // A tapped row toggles its option; a group with choice quantities, or an option's
            // edit area, opens the next options screen.
            _adapter.ItemClickCommand = ViewModel.ToggleOptionCommand;
            _adapter.ItemEditCommand = ViewModel.EditOptionCommand;
            _adapter.ChoiceQuantityClickCommand = ViewModel.ChoiceQuantitiesOptionCommand;
        }

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            Title = ViewModel.ParentOptionName;
            // The rows come from the view model's OptionGroups as it stands once loading has
            // completed.
            _optionGroupsList.ItemsSource = ViewModel.OptionGroups;
        }
    }
}
