/*
 * A messenger message with no payload; subscribers react only to its type and sender.
 */
using MvvmCross.Plugin.Messenger;

namespace AppCore.Messaging.Messages
{
    public class MainMenuOpenedMessage : MvxMessage
    {
        public MainMenuOpenedMessage(object sender) : base(sender)
        {
        }
    }
}
