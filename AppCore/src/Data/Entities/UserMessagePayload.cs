using System;
using System.Threading.Tasks;

namespace AppCore.Data.Entities
{
	/// <summary>
	/// Intent payload that gets passed to the AlertView.
	/// </summary>
	public class UserMessagePayload
	{
		/// <summary>
		/// -1 marks a payload without an id.
		/// </summary>
		protected const int DefaultId = -1;

		public UserMessagePayload(string message, Action<int> action, Func<Task> task = null, int id = DefaultId, bool usePresentingViewControllerForAlerts = false)
		{
			Message = message;
			AfterCloseAction = action;
			AfterCloseTask = task;
			Id = id;
			UsePresentingViewControllerForAlerts = usePresentingViewControllerForAlerts;
		}

        /// <summary>
        /// Wraps an existing payload: message and id are copied, while the alert flag comes from
        /// the argument.
        /// </summary>
        public UserMessagePayload(UserMessagePayload payload, Action<int> action, Func<Task> task = null, bool usePresentingViewControllerForAlerts = false)
        {
            Message = payload.Message;
            Id = payload.Id;
            // The composed action is never null, even when both parts are.
            AfterCloseAction = resultCode =>
            {
                // Ensure the previous message payload action happens first.
                payload.AfterCloseAction?.Invoke(resultCode);
                action?.Invoke(resultCode);
            };
            // The tasks run one after the other, the earlier payload's first; the composed task is
            // never null.
            AfterCloseTask = async () =>
            {
                if (payload.AfterCloseTask != null) await payload.AfterCloseTask();
                if (task != null) await task();
            };
            UsePresentingViewControllerForAlerts = usePresentingViewControllerForAlerts;
        }

        /// <summary>
        /// Determines whether the payload's message will be used in an alert; false if blank.
        /// </summary>
        public bool DisplayMessage => !string.IsNullOrWhiteSpace(Message);

		/// <summary>
		/// Gets the message.
		/// </summary>
		public string Message { get; protected set; }

		/// <summary>
		/// Gets the action to execute after alert is closed.
		/// </summary>
		public Action<int> AfterCloseAction { get; protected set; }

        /// <summary>
        /// Gets the task to execute after alert is closed.
        /// </summary>
        public Func<Task> AfterCloseTask { get; protected set; }

        public int Id { get; protected set; }

        public bool UsePresentingViewControllerForAlerts { get; protected set; }
    }
}
