using System.ComponentModel;
using Android.OS;
using Android.Views;
using AppCore.Annotations;
using AppCore.ViewModels.User;
using AppCoreUI.DroidResources;
using MvvmCross.Platforms.Android.Binding.Views;

namespace AppCoreUI.Droid.Views.User
{
    /// <summary>
    /// Saved delivery addresses to pick from, or a new one to add; in edit mode a tap on an address
    /// deletes it instead, as a tap on an item does in the basket's edit mode.
    /// </summary>
    [HideBasket]
    public class DeliveryAddressesView : FragmentBase
    {
        private MvxListView _addressList;

        protected override int LayoutId => Resource.Layout.User_DeliveryAddresses;

        private DeliveryAddressesViewModel ViewModel => (DeliveryAddressesViewModel) base.ViewModel;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _addressList = view.FindViewById<MvxListView>(Resource.Id.ListView);
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(ViewModel.IsEditing))
                _addressList.ItemClick = ViewModel.IsEditing ? ViewModel.DeleteDeliveryAddressCommand : ViewModel.SelectDeliveryAddressCommand;
        }
    }
}
