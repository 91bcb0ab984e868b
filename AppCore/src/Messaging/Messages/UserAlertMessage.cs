/*
 * A messenger message telling subscribers whether a user alert is visible (true) or hidden
 * (false).
 */
using MvvmCross.Plugin.Messenger;

namespace AppCore.Messaging.Messages
{
    public class UserAlertMessage : MvxMessage
    {
        public bool IsVisible { get; }

        public UserAlertMessage(object sender, bool visible) : base(sender)
        {
            IsVisible = visible;
        }
    }
}
