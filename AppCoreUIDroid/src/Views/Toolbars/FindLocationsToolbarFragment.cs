/*
 * Toolbar for the find-locations screen, with a search box and a list/map tab pair that drive a
 * FindLocationsViewModelBase. Typing copies the text into the view model's Address. Submitting, or
 * resuming with a non-blank query, runs ExecuteSearch. That searches by address at once or, while
 * a location search is running, waits for IsSearchingByLocation to turn false and then tries
 * again. Selecting a tab sets the view model's view type, updates both accessibility decorators
 * and announces the tab. On resume, the tab is re-selected if it disagrees with the view model.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;
using AppCore.ViewModels.Vendor;
using AppCoreUI.Droid.Accessibility;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.DroidResources;
using MvvmCross.Platforms.Android.Core;
using System;
using System.Threading.Tasks;
using MvvmCross.Core;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace AppCoreUI.Droid.Views.Toolbars
{
    public class FindLocationsToolbarFragment : OloFragmentBase
    {
		/// <summary>
		/// Tab positions in the layout's TabLayout; OnCreateView reads each tab's custom view at
		/// these indexes.
		/// </summary>
		private const int ListTabIndex = 0;
		private const int MapTabIndex = 1;

		private SearchView _search;
		private EditText _searchViewEditText;
		private TabLayout _tabs;
		private SelectedDecorator _listSelectedDecorator;
		private SelectedDecorator _mapSelectedDecorator;
        private ViewGroup _listTab;
        private ViewGroup _mapTab;
		
		protected override int LayoutId => Resource.Layout.Vendor_FindLocations_Toolbar;

        /// <summary>
        /// True when the selected tab and LocationViewType disagree, e.g. position 0 is selected
        /// while the type is Map. Any other combination counts as in sync.
        /// </summary>
        private bool TabsOutOfSync =>
            _tabs.SelectedTabPosition == ListTabIndex && ViewModel.LocationViewType == LocationViewType.Map ||
            _tabs.SelectedTabPosition == MapTabIndex && ViewModel.LocationViewType == LocationViewType.List;
		
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

			//find locations search bar
            _search = view.FindViewById<SearchView>(Resource.Id.SearchLocations);
			_search.SubmitButtonEnabled = true;
			_search.SetQueryHint(GetLanguage("FindLocations_SearchBar_Placeholder"));
			_search.QueryTextSubmit += OnQueryTextSubmitted;
			_search.QueryTextChange += OnQueryTextChange;
			
			//Find Locations search bar edit text for accessibility focus, just in case the user navigates past without setting focus
			_searchViewEditText = FindEditTextField(_search);
			// If the SearchView contains no EditText, the accessibility label stays unlinked and
			// SetAdaFocusOnSearchInput does nothing.
			if (_searchViewEditText != null)
			{
				var accessibleSearchMessage = view.FindViewById(Resource.Id.SearchLocationsAdaLabel);
				accessibleSearchMessage.LabelFor = _searchViewEditText.Id;
			}

			//tabs for changing between list and map of locations
			_tabs = view.FindViewById<TabLayout>(Resource.Id.LocationTabs);
			_tabs.TabSelected += OnTabSelected;
			// Each tab needs a ViewGroup custom view holding Image and Title children, because the
			// following lines dereference them directly.
			_listTab = _tabs.GetTabAt(ListTabIndex).CustomView as ViewGroup;
			_listTab.FindViewById<ImageView>(Resource.Id.Image).SetImageResource(Resource.Drawable.list);
			_listTab.FindViewById<TextView>(Resource.Id.Title).Text = GetLanguage("FindLocations_List_Label");
			// The list decorator starts as true and the map decorator as false. After that,
			// OnTabSelected keeps exactly one of them selected.
			_listSelectedDecorator = new SelectedDecorator(true, new ButtonTypeDecorator());
			_listTab.SetAccessibilityDelegate(new ViewAccessibilityDelegate(_listSelectedDecorator));
			_mapTab = _tabs.GetTabAt(MapTabIndex).CustomView as ViewGroup;
			_mapTab.FindViewById<ImageView>(Resource.Id.Image).SetImageResource(Resource.Drawable.map);
			_mapTab.FindViewById<TextView>(Resource.Id.Title).Text = GetLanguage("FindLocations_Map_Label");
			_mapSelectedDecorator = new SelectedDecorator(false, new ButtonTypeDecorator());
			_mapTab.SetAccessibilityDelegate(new ViewAccessibilityDelegate(_mapSelectedDecorator));


			return view;
        }
		
		public override void OnResume()
		{
			base.OnResume();
			
			//if the original request was a search, we can redo it
			if (!string.IsNullOrWhiteSpace(_search.Query))
			{
				ExecuteSearch();
			}

			// Selecting the tab raises TabSelected, so OnTabSelected re-executes
			// SetLocationViewTypeCommand with the view model's current value.
			if (!TabsOutOfSync) return;
			_tabs.GetTabAt(ViewModel.LocationViewType == LocationViewType.List ? ListTabIndex : MapTabIndex).Select();
		}

		public override void OnDestroyView()
		{
			// Handlers are detached before the base call so they cannot run against a destroyed
			// view.
			_search.QueryTextSubmit -= OnQueryTextSubmitted;
			_search.QueryTextChange -= OnQueryTextChange;
			_tabs.TabSelected -= OnTabSelected;
			base.OnDestroyView();
		}


		public void SetAdaFocusOnSearchInput()
		{
			_searchViewEditText?.SetAdaFocus();
		}

		private void OnTabSelected(object sender, TabLayout.TabSelectedEventArgs e)
		{
			// Any position other than ListTabIndex is treated as the map tab.
			var viewType = LocationViewType.Map;
			var selectedTab = _mapTab;
			if (e.Tab.Position == ListTabIndex)
			{
				viewType = LocationViewType.List;
				selectedTab = _listTab;
			}

			ViewModel.SetLocationViewTypeCommand.Execute(viewType);
			_listSelectedDecorator.IsSelected = viewType == LocationViewType.List;
			_mapSelectedDecorator.IsSelected = viewType == LocationViewType.Map;

			// ViewSelected is sent immediately. After a 200 ms delay on a background task,
			// ViewFocused is sent only if the tab has not gained accessibility focus by then.
			selectedTab.SendAccessibilityEvent(EventTypes.ViewSelected);
			Task.Run(async () =>
			{
				await Task.Delay(200);
				if(!selectedTab.IsAccessibilityFocused) selectedTab.SendAccessibilityEvent(EventTypes.ViewFocused);
			});
		}

		private void OnQueryTextSubmitted(object sender, SearchView.QueryTextSubmitEventArgs e)
		{
			ExecuteSearch();
		}

		private void OnQueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            // Only stores the text; no search runs until the query is submitted.
            ViewModel.Address = e.NewText;
        }

		private void ExecuteSearch()
		{
			//if we're searching by location, we can update our Locations result set after that completes;
			//otherwise search immediately and let the page update handle a change in the Locations result set, if relevant

			if (ViewModel.IsSearchingByLocation)
			{
				// Removing before adding keeps at most one subscription, however often
				// ExecuteSearch runs during a single location search.
				ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
				ViewModel.PropertyChanged += OnViewModelPropertyChanged;
			}
			else
			{
				ViewModel.SearchByAddressCommand.Execute();
			}
		}

		private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(FindLocationsViewModelBase.IsSearchingByLocation)) return;
			
			// While the location search is still running, keep waiting. Once the flag drops, the
			// handler unsubscribes and reruns ExecuteSearch, which then takes the address branch.
			if (ViewModel.IsSearchingByLocation) return;

			ViewModel.PropertyChanged -= OnViewModelPropertyChanged;

			ExecuteSearch();
		}

		/// <summary>
		/// Finds the first edit text child inside a view group, breadth first
		/// </summary>
		/// <param name="parent">View group to serach</param>
		/// <returns>First found child EditText or null</returns>
		private EditText FindEditTextField(ViewGroup parent)
		{
			// Descends into each child group before checking the next sibling, so the first
			// EditText in depth-first order is returned.
			var childCount = parent.ChildCount;
			for (var i = 0; i < childCount; ++i)
			{
				var child = parent.GetChildAt(i);
				if (child is EditText editText) return editText;
				if (child is ViewGroup childGroup)
				{
					editText = FindEditTextField(childGroup);
					if (editText != null) return editText;
				}
			}

			return null;
		}
		
		/// <summary>
		/// Hides the base ViewModel; the as-cast yields null if the bound view model is a different
		/// type.
		/// </summary>
		private FindLocationsViewModelBase ViewModel => base.ViewModel as FindLocationsViewModelBase;
	}
}
