/*
 * Wraps a Restaurant entity for binding in a list adapter: nearly every property reads straight
 * through to the wrapped entity, while IsFavorite is held locally and raises change notification.
 * The optional language binder and messenger are fixed at construction, and the lazily built
 * ShowInfoCommand uses the messenger to publish a VendorInfoMessage carrying this wrapper and the
 * restaurant Id.
 */
using System.Collections.Generic;
using System.Windows.Input;
using AppCore.Messaging.Messages;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    public class BindableRestaurant : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Must be non-null, because every pass-through property below dereferences it and nothing
        /// checks it at construction.
        /// </summary>
        private readonly Restaurant _restaurant;
        private ICommand _showInfoCommand;
        private bool _isFavorite;

        /// <summary>
        /// Enables us to receive our Language strings in the Adapter
        /// </summary>
        public IMvxLanguageBinder Language { get; private set; }

        /// <summary>
        /// Enables us to publish messages in the Adapter
        /// </summary>
        public IMvxMessenger Messenger { get; private set; }

        /// <summary>
        /// The language binder and messenger default to null; without a messenger, ShowInfoCommand
        /// still exists but does nothing when executed.
        /// </summary>
        public BindableRestaurant(Restaurant restaurant, bool isFavorite = false, IMvxLanguageBinder languageBinder = null, IMvxMessenger messenger = null)
        {
            _restaurant = restaurant;
            IsFavorite = isFavorite;
            Language = languageBinder;
            Messenger = messenger;
        }
        
        /// <summary>
        /// Created on first access and then reused, so every binding gets the same command
        /// instance.
        /// </summary>
        public ICommand ShowInfoCommand => _showInfoCommand ??
            (_showInfoCommand = new MvxCommand(() =>
                {
                    if (Messenger != null)
                    {
                        // The message carries this wrapper itself together with the Id read from
                        // the wrapped restaurant.
                        Messenger.Publish(new VendorInfoMessage(this, Id));
                    }
                }));

        public bool IsFavorite 
        {
            get
            {
                return _isFavorite;
            }
            set
            {
                _isFavorite = value;
                // Raised on every set, even when the value is unchanged, because the field is
                // assigned directly rather than through SetProperty.
                _ = RaisePropertyChanged(() => IsFavorite);
            }
        }
        
        //
        // Wrapped Restaurant class
        //

        public long Id { get => _restaurant.Id; }
        /// <summary>
        /// These getters hold no state of their own and raise no change notification, so a change
        /// inside the wrapped Restaurant reaches a binding only when something re-reads the
        /// property.
        /// </summary>
        public string Name { get => _restaurant.Name; }
        public double Distance { get => _restaurant.Distance; }
        public string StreetAddress { get => _restaurant.StreetAddress; }
        public bool SupportsOnlineOrdering { get => _restaurant.SupportsOnlineOrdering; }
        public bool SupportsNationalMenu { get => _restaurant.SupportsNationalMenu; }
        public bool SupportsCurbside { get => _restaurant.SupportsCurbside; }
        public bool SupportsDispatch { get => _restaurant.SupportsDispatch; }
        public bool SupportsDineIn { get => _restaurant.SupportsDineIn; }
        public string Telephone { get => _restaurant.Telephone; }
        public bool CanDeliver { get => _restaurant.CanDeliver; }
        public bool CanPickup { get => _restaurant.CanPickup; }
        public bool IsAvailable { get => _restaurant.IsAvailable; }
        public decimal MinimumDeliveryOrder { get => _restaurant.MinimumDeliveryOrder; }
        public string DeliveryArea { get => _restaurant.DeliveryArea; }
        public string AvailabilityMessage { get => _restaurant.AvailabilityMessage; }
        /// <summary>
        /// The lists are the entity's own instances, so changes made through them alter the wrapped
        /// Restaurant.
        /// </summary>
        public IList<TimeMode> SupportedTimeModes { get => _restaurant.SupportedTimeModes; }
        public string CustomerFacingMessage { get => _restaurant.CustomerFacingMessage; }
        public IList<string> Attributes { get => _restaurant.Attributes; }
        public IList<RestaurantCustomLabel> Labels { get => _restaurant.Labels; }
        public double Latitude { get => _restaurant.Latitude; }
        public double Longitude { get => _restaurant.Longitude; }
        public bool SupportsDriveThru { get => _restaurant.SupportsDriveThru; }
        public bool ShowCalories { get => _restaurant.ShowCalories; }
        public IList<string> SupportedCountries { get => _restaurant.SupportedCountries; }
        public bool SupportsBasketTransfers { get => _restaurant.SupportsBasketTransfers; }
    }
}
