/*
 * A messenger message carrying an order status and an UpdateMostRecentOrders flag. The flag
 * defaults to false when the publisher omits it.
 */
using MvvmCross.Plugin.Messenger;
using MibeRex.Entities;

namespace AppCore.Messaging.Messages
{
    public class MostRecentOrderChangedMessage : MvxMessage
    {
        public OrderStatus Order { get; private set; }
        public bool UpdateMostRecentOrders { get; private set; }

        public MostRecentOrderChangedMessage(object sender, OrderStatus order, bool updateMostRecentOrders = false) : base(sender)
        {
            Order = order;
            UpdateMostRecentOrders = updateMostRecentOrders;
        }
    }
}
