/*
 * Shows the user's offers in a recycler list, with a footer row after the last offer and an
 * empty-state text with a tinted image. The adapter is made once in OnCreate and survives view
 * recreation, while its inflate and click events are attached in OnViewCreated and detached in
 * OnDestroyView. The adapter asks LayoutForPosition which layout to use for each row.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using AppCore.ViewModels.User;
using AppCoreUI.Droid.Adapters;
using AppCoreUI.Droid.Decorators;
using AppCoreUI.Droid.Extensions;
using MibeRex.Entities;
using AppCoreUI.Droid;
using AppCoreUI.DroidResources;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Content.Res;

namespace AppCoreUI.Droid.Views
{
    public class OffersListView : FragmentBase, ILayoutMapper
    {
        private  OffersListViewModel ViewModel => (OffersListViewModel)base.ViewModel;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Read once at creation and used later for each row's pressed background.
            _backgroundColor = Activity.GetThemeColor(Resource.Attribute.olo_color_background);
            _adapter = new SimpleRecyclerAdapter((IMvxAndroidBindingContext)BindingContext, this);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _offersList = view.FindViewById<MvxRecyclerView>(Resource.Id.OffersList);
            
            _offersList.SetItemAnimator(new DefaultItemAnimator {SupportsChangeAnimations = true});
            _offersList.AddItemDecoration(new DividerItemDecoration(Activity));
            _offersList.HasFixedSize = true;
            _offersList.Adapter = _adapter;
            // A layout manager is set here only when none exists; OnLoadingComplete replaces it
            // regardless.
            if (_offersList.GetLayoutManager() == null)
            {
                _offersList.SetLayoutManager(new LinearLayoutManager(Activity));
            }

            _adapter.OnViewInflated += OnAdapterViewInflated;
            _adapter.OnViewClicked += OnAdapterViewClicked;
            
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _adapter.OnViewInflated -= OnAdapterViewInflated;
            _adapter.OnViewClicked -= OnAdapterViewClicked;
        }

        public int LayoutForPosition(int position)
        {
            // Example: with 3 offers the list holds 4 items, so position 3 gets the footer layout
            // and positions 0 to 2 get the offer item layout.
            return position == _adapter.ItemCount - 1 ? _footerLayoutId : Resource.Layout.User_OffersListItem;
        }
        
        protected override int LayoutId => Resource.Layout.User_OffersList;

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            Title = GetLanguage("OffersList_Title");
            _offersList.SetLayoutManager(new LinearLayoutManager(Activity));

            var emptyTextString = ViewModel.Language.GetText("Offers_EmptyList_Text");

            var emptyOffersView = View.FindViewById(Resource.Id.EmptyOffersContainer);
            var emptyTextView = emptyOffersView.FindViewById<TextView>(Resource.Id.DisplayText);

            emptyTextView.Text = emptyTextString;

            var drawable = Resources.GetDrawable(Resource.Drawable.offers_noresults);
            // The no-results image is tinted with the theme's body accent color.
            drawable.SetLegacyTint(Context.GetThemeColor(Resource.Attribute.olo_color_body_accent));

            var emptyImage = emptyOffersView.FindViewById<ImageView>(Resource.Id.NoResultsImage);
            emptyImage.SetImageDrawable(drawable);

            SetOffers();
        }

        private void SetOffers()
        {
            // Insert the footer layout resource id as a dummy data point in this list.
            // This will trigger the adapter to create a view using the footer layout resource id
            var items = new List<object>();
            items.AddRange(ViewModel.Offers);
            // The footer id is both a data item and the layout for the last row, so it must stay
            // the final element for LayoutForPosition to match it.
            items.Add(_footerLayoutId);
            _offersList.ItemsSource = items;
        }

        // Various Events

        private void OnAdapterViewInflated(object sender, SimpleRecyclerAdapter.ViewInflatedEventArgs e)
        {
            // Only offer rows get the pressed background; the footer row is left plain.
            if (e.LayoutId != _footerLayoutId)
            {
                e.View.AddPressedBackgroundState((int)_backgroundColor);
            }
        }

        private async void OnAdapterViewClicked(object sender, SimpleRecyclerAdapter.RecyclerViewEventArgs e)
        {
            // Only LoyaltyReward items open an offer; a click on the footer, whose data is an int,
            // does nothing.
            if (e.Data is LoyaltyReward reward)
                await ViewModel.ViewOfferCommand.ExecuteAsync(reward);
        }
        
        private Color _backgroundColor;
        private SimpleRecyclerAdapter _adapter;
        /// <summary>
        /// EmptyFooter serves as the footer, both as its layout and as its list item.
        /// </summary>
        private readonly int _footerLayoutId = Resource.Layout.EmptyFooter;
        private MvxRecyclerView _offersList;
    }
}
