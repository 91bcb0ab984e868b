/*
 * Shows the home screen inside the app container as one recycler list: a hero header row, then the
 * closest restaurant, then the view model's menu items. OnCreate builds the adapter around a
 * source modifier and starts the location service. When that command finishes, any deep-link URI
 * on the activity's intent goes to the URL processor. After loading completes, the title is bound
 * to the current user and the list is filled. Each row is then mapped by its item's type to a
 * command, a view type and a layout.
 */
using System;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using AppCore;
using AppCore.Services;
using AppCore.ViewModels;
using AppCoreUI.Droid.Adapters;
using AppCoreUI.Droid.Decorators;
using AppCoreUI.DroidResources;
using Microsoft.AppCenter.Analytics;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace AppCoreUI.Droid.Views
{
	[MvxFragmentPresentation(ActivityHostViewModelType = typeof(AppContainerViewModel))]
	public class HomeView : FragmentBase<HomeViewModel>
	{
		/// <summary>
		/// View type codes produced by GetItemViewType and switched on in GetItemLayoutId, so the
		/// three values must stay distinct.
		/// </summary>
		private const int ItemViewTypeHeader = 1;
		private const int ItemViewTypeVendor = 2;
		private const int ItemViewTypeMenuItem = 3;
		private const int UnknownIndex = -1;
	
		private MvxRecyclerView _recycler;
		private OloRecyclerAdapter _adapter;

		[Preserve]
		public HomeView() { }

		protected override int LayoutId => Resource.Layout.Home;
		
		protected override int InitialAdaFocusDelay => 500;
		
		protected override bool PresentationAddToBackStack => false;
	
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// The source modifier lets OnItemsSourceUpdated rewrite each list assigned to
			// ItemsSource, adding the header and restaurant rows.
			var sourceModifier = new AdapterSourceModifier { ItemSourceModified = OnItemsSourceUpdated };
			_adapter = new OloRecyclerAdapter(BindingContext as IMvxAndroidBindingContext, sourceModifier);
			// The finish callback is registered before the command is first executed on the next
			// line.
			AddFocusCommand(OnStartLocationServiceCommandFinished, ViewModel.StartLocationServiceCommand);
			// OnResume executes the same command again with true, so on first display it runs
			// twice: once with false, once with true.
			ViewModel.StartLocationServiceCommand.Execute(false);
		}

		private void OnStartLocationServiceCommandFinished(/* unused */ int _)
		{
			// Will navigate to the location if one was deep linked too
			var targetUri = Activity.Intent?.Data?.ToString();
			// An intent without data yields a null targetUri, which is passed along unchanged.
			UrlProcessor.HandleNavigationResult(targetUri, Mvx.IoCProvider.Resolve<Presenter>());
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			_recycler = View.FindViewById<MvxRecyclerView>(Resource.Id.HomeMenuList);
			_recycler.SetItemAnimator(new DefaultItemAnimator {SupportsChangeAnimations = true});
			_recycler.AddItemDecoration(new DividerItemDecoration(Activity));
			_recycler.Adapter = _adapter;
			_recycler.ItemTemplateSelector = new CommandTemplateSelector
			{
				ItemCommandSelector = GetItemCommand,
				ItemLayoutIdSelector = GetItemLayoutId,
				ItemViewTypeSelector = GetItemViewType
            };
			// A layout manager is only set here if the layout supplied none; OnLoadingComplete
			// replaces it with a new one anyway.
			if (_recycler.GetLayoutManager() == null) _recycler.SetLayoutManager(new LinearLayoutManager(Activity));
		}

		public override void OnResume()
		{
			base.OnResume();
			ViewModel.StartLocationServiceCommand.Execute(true);
		}
		
		public override void OnStop()
		{
			base.OnStop();
			ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			// Forces a blocking collection of generations 0 and 1 after the view is torn down.
			GC.Collect(1, GCCollectionMode.Forced);
		}

		protected override void OnLoadingComplete()
		{
			base.OnLoadingComplete();

			// The WelcomeText converter turns CurrentUser into the fragment title.
			CreateBindingSet()
				.Bind(this)
					.For(fragment => fragment.Title)
					.To(vm => vm.CurrentUser)
						.WithConversion("WelcomeText")
				.Apply();
			
			// The handler is attached here and removed in OnStop; a closest location found before
			// it was attached is shown at once.
			_recycler.SetLayoutManager(new LinearLayoutManager(Activity));
			ViewModel.PropertyChanged += OnViewModelPropertyChanged;
			// If ClosestLocation is still null, the list stays empty until the property-changed
			// handler sees it set.
			if (ViewModel.ClosestLocation != null) _recycler.ItemsSource = ViewModel.MenuItems;
		}

		private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only ClosestLocation changes trigger a rebuild; all other property names are
			// ignored.
			if (e.PropertyName != nameof(HomeViewModel.ClosestLocation)) return;
			// Returns without doing anything if the recycler has not been looked up yet.
			if (_recycler == null) return;
			
			// Setting ItemsSource runs OnItemsSourceUpdated through the source modifier, so a new
			// closest location rebuilds the whole list with its header and vendor row.
			_recycler.ItemsSource = ViewModel.MenuItems;
		}


		/// <summary>
		/// Builds the rows in a fixed order: the header layout id as an int, then ClosestLocation
		/// if set, then the assigned items. For example, a location plus two menu items gives four
		/// entries: [Home_HeroImage id, restaurant, item1, item2]. A null source gives only the
		/// header and location. A non-null source must be castable to IEnumerable&lt;object&gt;.
		/// </summary>
		private System.Collections.IEnumerable OnItemsSourceUpdated(System.Collections.IEnumerable updated)
		{
			var items = new System.Collections.Generic.List<object> { Resource.Layout.Home_HeroImage };

			if (ViewModel.ClosestLocation != null) items.Add(ViewModel.ClosestLocation);
			if (updated != null) items.AddRange((System.Collections.Generic.IEnumerable<object>)updated);

			return items;
        }

		private ICommand GetItemCommand(object item)
		{
			// The int header row gets no command. Any Restaurant opens the closest location, and
			// anything else counts as a menu item.
			switch (item)
			{
				case int _: 
					return null;
				case MibeRex.Entities.Restaurant _: 
					return ViewModel.ShowClosestLocationCommand;
				default: 
					return ViewModel.MenuItemSelectedCommand;
			}
		}
		
		private int GetItemViewType(object item)
		{
			switch (item)
			{
				case int _:
					return ItemViewTypeHeader;
				// A Restaurant is a vendor row only when it is the same object as ClosestLocation;
				// any other Restaurant falls through to the menu item type.
				case MibeRex.Entities.Restaurant _ when item == ViewModel.ClosestLocation && ViewModel.ClosestLocation != null:
					return ItemViewTypeVendor;
				default:
					return ItemViewTypeMenuItem;	
			}
		}
		
		private int GetItemLayoutId(int viewType)
		{
			switch (viewType)
			{
				case ItemViewTypeHeader:
					return Resource.Layout.Home_HeroImage;
				case ItemViewTypeVendor:
					return Resource.Layout.Menu_Item_VendorLocation;
				// Covers menu items and any view type code not listed above.
				default:
					return Resource.Layout.Menu_Item;
			}
		}
	}
}
