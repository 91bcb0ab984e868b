/*
 * Routes command-finished notifications to focus actions. Each instance creates its own messenger
 * hub, subscribes to CommandFinishedMessage in its constructor, and keeps a map from command hash
 * codes to actions. PublishCommandFinished sends a message through that hub, which calls
 * OnCommandFinished, and the action registered for the message's command receives its result code.
 * Dispose unsubscribes and clears the map.
 */
using AppCore.Messaging.Messages;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace AppCore.Accessibility
{
    public class AdaFocusSetter : IAdaFocusSetter
    {
        private Lazy<IMvxMessenger> AdaFocusMessenger { get; } =
            new Lazy<IMvxMessenger>(() => new MvxMessengerHub(), true);

        private MvxSubscriptionToken _focusToken = null;

        //Maps any command's hashcode to a particular action, to be used when the command publishes a message upon finishing executing.
        private Dictionary<int, Action<int>> _commandMapping = new Dictionary<int, Action<int>>();

        public AdaFocusSetter()
        {
            _focusToken = AdaFocusMessenger.Value.Subscribe<CommandFinishedMessage>(OnCommandFinished);
        }

        public void AddFocusCommand(Action<int> action, params ICommand[] commands)
        {
            // A later registration for the same command replaces the earlier action, because
            // commands are matched by hash code only.
            foreach (var command in commands)
                _commandMapping[command.GetHashCode()] = action;
        }

        public void Dispose()
        {
            AdaFocusMessenger.Value.Unsubscribe<CommandFinishedMessage>(_focusToken);

            _commandMapping?.Clear();
        }

        public void PublishCommandFinished(CommandFinishedMessage commandFinishedMessage) => AdaFocusMessenger.Value?.Publish(commandFinishedMessage);

        private void OnCommandFinished(CommandFinishedMessage message)
        {
            if (message?.Command == null)
                return;

            _commandMapping.TryGetValue(message.Command.GetHashCode(), out var action);

            action?.Invoke(message.ResultCode);
        }
    }
}
