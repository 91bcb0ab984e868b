/*
 * A messenger message wrapping a UserMessagePayload in a readonly field. It is the same payload
 * type that MessageCourier delivers.
 */
using AppCore.Data.Entities;
using MvvmCross.Plugin.Messenger;

namespace AppCore.Messaging.Messages
{
    public class UserMessage : MvxMessage
    {
        public readonly UserMessagePayload Payload;

        public UserMessage(object sender, UserMessagePayload payload) : base(sender)
        {
            Payload = payload;
        }
    }
}
