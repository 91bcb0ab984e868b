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
        /// Only the started flag is kept from these arguments.
        /// </summary>
        public ModalViewChangedMessage(object sender, bool blocking, bool started) : base(sender)
        {
            IsStarted = started;
        }
    }
}
