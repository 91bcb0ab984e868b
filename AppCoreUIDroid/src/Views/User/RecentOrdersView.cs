/*
 * Fills the recent-orders list with an adapter built from the fragment's binding context, the view
 * model's manual-fire command and its language, then sets the view model's RecentOrders as the
 * adapter's items.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AppCore.ViewModels.User;
using AppCoreUI.Droid.Adapters;
using AppCoreUI.DroidResources;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace AppCoreUI.Droid.Views.User
{
    /// <summary>
    /// Recent orders list; a row whose order waits for manual fire can release it through
    /// ManualFireOrderCommand.
    /// </summary>
    public class RecentOrdersView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.User_RecentOrders;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var ordersList = view.FindViewById<ListView>(Resource.Id.RecentOrdersList);

            // The binding context is hard-cast to IMvxAndroidBindingContext, which throws
            // InvalidCastException if it is another kind.
            var adapter = new RecentOrdersListAdapter(View.Context, (IMvxAndroidBindingContext) BindingContext, ViewModel.ManualFireOrderCommand, ViewModel.Language);

            ordersList.Adapter = adapter;
            // ItemsSource is assigned after the adapter is attached to the list.
            adapter.ItemsSource = ViewModel.RecentOrders;
        }

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            Title = GetLanguage("RecentOrders_Title");
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // The null-conditional steps skip disposal when the view or the image is absent.
            View?.FindViewById<ImageView>(Resource.Id.NoRecents)?.Dispose();
        }

        private RecentOrdersViewModel ViewModel => (RecentOrdersViewModel) base.ViewModel;
    }
}
