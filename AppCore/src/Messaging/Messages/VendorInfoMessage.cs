/*
 * A messenger message carrying a restaurant id as a long, set only by the constructor.
 */
using MvvmCross.Plugin.Messenger;

namespace AppCore.Messaging.Messages
{
    public class VendorInfoMessage : MvxMessage
    {
        public VendorInfoMessage(object sender, long restaurantId) : base(sender)
        {
            RestaurantId = restaurantId;
        }

        public long RestaurantId { get; private set; }
    }
}
