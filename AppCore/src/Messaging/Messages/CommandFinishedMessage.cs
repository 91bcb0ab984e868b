/*
 * A messenger message reporting a finished command, carrying the command instance and an integer
 * result code.
 */
using MvvmCross.Plugin.Messenger;
using System.Windows.Input;

namespace AppCore.Messaging.Messages
{
    public class CommandFinishedMessage : MvxMessage
    {
        public ICommand Command { get; }
        public int ResultCode { get; }

        public CommandFinishedMessage(object sender, ICommand command, int resultCode) : base(sender)
        {
            Command = command;
            ResultCode = resultCode;
        }
    }
}
