/*
 * Lists the user's favorites. A tap orders one and a long press deletes one, each by running a
 * view-model command with the favorite at the touched position. After either action, accessibility
 * focus moves to the row now at that position, or to the last row if the list shrank past it. With
 * no favorites left it goes to the empty-state view, and with no row view found it goes to the
 * title. The touched position waits in _selectedIndex and is used by whichever comes first: the
 * adapter's data-set observer or the command-finished callback. Using it resets the index to -1,
 * so the second trigger does nothing.
 */
using System.Linq;
using Android.Database;
using Android.OS;
using Android.Views;
using Android.Widget;
using AppCore.Annotations;
using AppCore.ViewModels.User;
using AppCoreUI.DroidResources;
using AppCoreUI.Droid.Adapters;
using AppCoreUI.Droid.Extensions;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MibeRex.Entities;

namespace AppCoreUI.Droid.Views.User
{
    public class FavoritesView : FragmentBase
    {
        /// <summary>
        /// Sentinel for _selectedIndex meaning no action is waiting to move focus.
        /// </summary>
        private const int UnknownIndex = -1;
        private ListView _favoritesList;
        private View _emptyView;
        private OloDataSetObserver _dataObserver;

        private int _selectedIndex;

        protected override int LayoutId => Resource.Layout.User_Favorites;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _selectedIndex = UnknownIndex;
            // Both a change and an invalidation of the adapter data go to the same handler, so
            // either can move focus.
            _dataObserver = new OloDataSetObserver
            {
                OnDataSetChanged = OnDataSetChanged,
                OnDataSetInvalidated = OnDataSetChanged,
            };
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            Title = GetLanguage("Favorites_Title");
            _favoritesList = view.FindViewById<ListView>(Resource.Id.ListView);
            _emptyView = view.FindViewById(Resource.Id.NoFavorites);

            // OnFavoriteCommandFinished is handed to AddFocusCommand together with both favorite
            // commands.
            AddFocusCommand(OnFavoriteCommandFinished,
                ViewModel.DeleteFavoriteCommand,
                ViewModel.OrderFavoriteCommand
            );
        }

        public override void OnResume()
        {
            base.OnResume();

            // Attached here and detached in OnPause as a pair, so each pause and resume cycle
            // leaves exactly one subscription of each.
            _favoritesList.ItemClick += OnOrderFavorite;
            _favoritesList.ItemLongClick += OnRemoveFavorite;
            _favoritesList.Adapter.RegisterDataSetObserver(_dataObserver);
        }

        public override void OnPause()
        {
            base.OnPause();

            _favoritesList.ItemClick -= OnOrderFavorite;
            _favoritesList.ItemLongClick -= OnRemoveFavorite;
            _favoritesList.Adapter.UnregisterDataSetObserver(_dataObserver);
        }

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();
            
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            _emptyView?.Dispose();
        }

        private void OnRemoveFavorite(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            _selectedIndex = e.Position;
            // The list position is used directly as an index into Faves.
            ViewModel.DeleteFavoriteCommand.Execute(ViewModel.Faves[_selectedIndex]);
        }

        private void OnOrderFavorite(object sender, AdapterView.ItemClickEventArgs e)
        {
            _selectedIndex = e.Position;
            ViewModel.OrderFavoriteCommand.Execute(ViewModel.Faves[_selectedIndex]);
        }

        private void OnFavoriteCommandFinished(int ignored = UnknownIndex)
        {
            // Skips when the adapter row count differs from Faves, for example 5 rows against 4
            // favorites right after a delete. In that case the data-set observer moves focus once
            // the adapter catches up. It also skips when no action is pending.
            if (_favoritesList.Adapter.Count != ViewModel.Faves.Count || _selectedIndex == UnknownIndex)
            {
                return;
            }

            SetAdaFocusAfterFavoriteAction();
        }

        private void OnDataSetChanged()
        {
            if (_selectedIndex == UnknownIndex)
            {
                return;
            }

            SetAdaFocusAfterFavoriteAction();
        }

        private void SetAdaFocusAfterFavoriteAction(bool actionCanceled = false)
        {
            // The index is copied and reset before any early return, so each pending action is
            // used exactly once.
            var adapterIndex = _selectedIndex;
            _selectedIndex = UnknownIndex;

            if (!ViewModel.Faves.Any())
            {
                _emptyView.SetAdaFocus();
                return;
            }

            var numberOfFaves = ViewModel.Faves.Count;
            // Clamps to the last row. Deleting index 3 of 4 favorites leaves 3, so focus goes to
            // index 2.
            if (adapterIndex >= numberOfFaves)
            {
                adapterIndex = numberOfFaves - 1;
            }

            // A null row view or a missing container falls through to focusing the title.
            var viewForPosition = _favoritesList.GetViewForPosition(adapterIndex);
            var itemContainer = viewForPosition?.FindViewById(Resource.Id.FavoriteItemContainer);
            if (itemContainer != null)
            {
                // When actionCanceled is true, the double-focus variant is used. For the title,
                // focus is simply set twice.
                if (actionCanceled)
                {
                    itemContainer.DoubleSetAdaFocus();
                    return;
                }

                itemContainer.SetAdaFocus();
                return;
            }

            SetAdaFocusOnTitle();
            if (actionCanceled)
            {
                SetAdaFocusOnTitle();
            }
        }

        /// <summary>
        /// The hard cast throws InvalidCastException for any other view model type.
        /// </summary>
        private FavoritesViewModel ViewModel => (FavoritesViewModel) base.ViewModel;
    }
}
