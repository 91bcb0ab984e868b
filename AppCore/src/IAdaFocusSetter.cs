/*
 * Declares focus registration per command and the publishing of command-finished messages, and is
 * disposable.
 */
using System;
using System.Windows.Input;
using AppCore.Messaging.Messages;

namespace AppCore
{
    public interface IAdaFocusSetter : IDisposable
    {
        void AddFocusCommand(Action<int> action, params ICommand[] commands);

        void PublishCommandFinished(CommandFinishedMessage commandFinishedMessage);
    }
}
