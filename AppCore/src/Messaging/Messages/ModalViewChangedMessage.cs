using MvvmCross.Plugin.Messenger;

namespace AppCore.Messaging.Messages
{
    public class ModalViewChangedMessage : MvxMessage
    {
        /// <summary>
        /// Indicates wether the message represents the modal view having been started/shown (true) or finished/hidden (false).
        /// </summary>
        public bool IsStarted { get; }

        /// <summary>
        /// Indicates whether the modal view blocks the back button while it shows.
        /// </summary>
        public bool IsBlocking { get; }

        public ModalViewChangedMessage(object sender, bool blocking, bool started) : base(sender)
        {
            IsBlocking = blocking;
            IsStarted = started;
        }
    }
}
