/*
 * Messenger message that carries the Delivery given at construction, readable afterwards through
 * Added.
 */
using MvvmCross.Plugin.Messenger;
using MibeRex.Entities;

namespace AppCore
{
    public class DeliveryAddedMessage : MvxMessage
    {
        public DeliveryAddedMessage(object sender, Delivery delivery) : base(sender)
        {
            Added = delivery;
        }

        public Delivery Added { get; private set; }
    }
}
