/*
 * Holds one row of a delivery list. Update copies a delivery's status and id, plus a one-based
 * position, from a new order snapshot, and reports through a ref flag whether the status changed.
 * SeeDispatchStatusCommand turns the position back into a zero-based index and navigates to the
 * status screen for the stored order. Update must run before the command is used, because the
 * command depends on the order id that Update saves.
 */
using System;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.User
{
    public class DispatchSummaryItemViewModel:MvxViewModel
    {
        public IMvxNavigationService NavigationService { get; } = Mvx.IoCProvider.Resolve<IMvxNavigationService>();

        private string _orderId;
        
        private Delivery _delivery;

        public Delivery Delivery
        {
            get => _delivery;
            set
            {
                _delivery = value;
                RaisePropertyChanged(() => Delivery);
            }
        }

        private int _deliveryIndex;

        public int DeliveryIndex
        {
            get { return _deliveryIndex; }
            set
            {
                _deliveryIndex = value;
                RaisePropertyChanged(() => DeliveryIndex);
            }
        }
        
        private DeliveryState _currentState;
        public DeliveryState CurrentState
        {
            get { return _currentState; }
            set
            {
                _currentState = value;
                RaisePropertyChanged(()=>CurrentState);
            }
        }

        private string _id;

        public string Id
        {
            get { return _id; }
            set { _id = value;
                RaisePropertyChanged(()=>Id);
            }
        }

        public void Update(OrderStatus order, Delivery delivery, int deliveryIndex, ref bool updated)
        {
            // Keeps the flag true once an earlier row has set it. The comparison must run before
            // CurrentState is overwritten below; on the first call CurrentState still holds the
            // default DeliveryState.
            updated = updated || CurrentState != delivery.Status;
            Delivery = delivery;
            CurrentState = delivery.Status;
            // Stored as one-based for display, so index 0 shows as 1.
            DeliveryIndex = deliveryIndex + 1;
            // Writes the field directly, so no change notification is raised for Id.
            _id = delivery.Id;
            _orderId=   order.Id;
        }
        
        /// <summary>
        /// Expression-bodied, so each read creates a new command.
        /// </summary>
        public ICommand SeeDispatchStatusCommand =>
            new MvxAsyncCommand(async () =>
            {
                // Undoes the +1 from Update, so a shown position of 3 navigates to index 2.
                await NavigationService.Navigate<DispatchStatusViewModel, DispatchStatusViewModel.NavigationParameters>(new DispatchStatusViewModel.NavigationParameters(_orderId, DeliveryIndex - 1));
            });
    }
}
