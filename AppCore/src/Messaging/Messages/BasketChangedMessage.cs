/*
 * A messenger message carrying the changed basket along with the sender that published it.
 */
using MvvmCross.Plugin.Messenger;
using MibeRex.Entities;

namespace AppCore.Messaging.Messages
{
    public class BasketChangedMessage : MvxMessage
    {
        public Basket Basket { get; private set; }

        public BasketChangedMessage(object sender, Basket basket) : base(sender)
        {
            Basket = basket;
        }
    }
}
