/*
 * A messenger message carrying the restaurant that is now current, set once when the message is
 * constructed.
 */
using MvvmCross.Plugin.Messenger;
using MibeRex.Entities;

namespace AppCore.Messaging.Messages
{
    public class RestaurantChangedMessage : MvxMessage
    {
        public Restaurant Restaurant { get; private set; }

        public RestaurantChangedMessage(object sender, Restaurant restaurant) : base(sender)
        {
            Restaurant = restaurant;
        }
    }
}
