/*
 * A messenger message carrying the menu option whose selected sub-options changed; the option is
 * set only by the constructor.
 */
using AppCore.ViewModels.Adapters;
using MvvmCross.Plugin.Messenger;

namespace AppCore.Messaging.Messages
{
    public class SelectedSubOptionsChangedMessage : MvxMessage
    {
        public SelectedSubOptionsChangedMessage(object sender, IMenuOption option) : base(sender)
        {
            Option = option;
        }

        public IMenuOption Option { get; private set; }
    }
}
