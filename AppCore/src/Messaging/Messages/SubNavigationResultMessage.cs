/*
 * A messenger message pairing an untyped result object with a string MessageId. Only MessageId can
 * be changed after construction.
 */
using MvvmCross.Plugin.Messenger;

namespace AppCore.Messaging.Messages
{
    public class SubNavigationResultMessage : MvxMessage
    {
        public object Result { get; private set; }
        public string MessageId { get; set; }

        public SubNavigationResultMessage(object sender, string messageId, object result) : base(sender)
        {
            Result = result;
            MessageId = messageId;
        }
    }
}
