/*
 * A messenger message carrying the User that changed; the value is fixed by the constructor.
 */
using AppCore.Data.Entities;
using MvvmCross.Plugin.Messenger;

namespace AppCore.Messaging.Messages
{
    public class UserChangedMessage : MvxMessage
    {
        public User User { get; private set; }

        public UserChangedMessage(object sender, User user) : base(sender)
        {
            User = user;
        }
    }
}
