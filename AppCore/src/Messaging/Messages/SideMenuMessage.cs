/*
 * A messenger message telling subscribers whether the side menu is open (true) or closed (false).
 */
using MvvmCross.Plugin.Messenger;

namespace AppCore.Messaging.Messages
{
    public class SideMenuMessage : MvxMessage
    {
        public bool MenuOpen { get; }

        public SideMenuMessage(object sender, bool menuOpen) : base(sender)
        {
            MenuOpen = menuOpen;
        }
    }
}
