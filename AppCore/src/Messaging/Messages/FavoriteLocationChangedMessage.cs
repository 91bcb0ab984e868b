/*
 * A messenger message carrying a BindableRestaurant, published when a favorite location changes.
 */
using AppCore.ViewModels.Adapters;
using MvvmCross.Plugin.Messenger;

namespace AppCore.Messaging.Messages
{
    public class FavoriteLocationChangedMessage : MvxMessage
    {
        public BindableRestaurant Restaurant { get; private set; }

        public FavoriteLocationChangedMessage(object sender, BindableRestaurant restaurant) : base(sender)
        {
            Restaurant = restaurant;
        }
    }
}
