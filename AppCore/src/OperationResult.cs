/*
 * Describes an operation's outcome for the UI: an info or error message, or an exception, plus a
 * result code and an optional callback to run after the message closes. All constructors are
 * private, so instances come only from the static factories. Each constructor sets either
 * AfterCloseAction or AfterCloseTask and leaves the other null, and no property can change after
 * construction.
 */
using System;
using System.Threading.Tasks;

namespace AppCore
{
    public class OperationResult
    {
        private OperationResult(string message, bool isError, int resultCode, Action afterCloseAction = null)
        {
            Message = message;
            ResultCode = resultCode;
            AfterCloseAction = afterCloseAction;
            IsError = isError;
        }

        /// <summary>
        /// Message stays null here, so DisplayMessage depends on the exception, and IsError is
        /// forced to true.
        /// </summary>
        private OperationResult(Exception exception, int resultCode, Action afterCloseAction = null)
        {
            Exception = exception;
            AfterCloseAction = afterCloseAction;
            IsError = true;
            ResultCode = resultCode;
        }

        private OperationResult(string message, bool isError, int resultCode, Func<Task> afterCloseTask)
        {
            Message = message;
            ResultCode = resultCode;
            AfterCloseTask = afterCloseTask;
            IsError = isError;
        }

        private OperationResult(Exception exception, int resultCode, Func<Task> afterCloseTask)
        {
            Exception = exception;
            AfterCloseTask = afterCloseTask;
            IsError = true;
            ResultCode = resultCode;
        }

        /// <summary>
        /// When no code is given, info results default to code 0 and error results to -1.
        /// </summary>
        public static OperationResult ShowInfo(string message, Func<Task> afterCloseTask)
        {
            return ShowInfo(message, 0, afterCloseTask);
        }

        public static OperationResult ShowInfo(string message, int resultCode, Func<Task> afterCloseTask)
        {
            return new OperationResult(message, false, resultCode, afterCloseTask);
        }

        public static OperationResult ShowError(string message, Func<Task> afterCloseTask)
        {
            return ShowError(message, -1, afterCloseTask);
        }

        public static OperationResult ShowError(string message, int resultCode, Func<Task> afterCloseTask)
        {
            return new OperationResult(message, true, resultCode, afterCloseTask);
        }

        public static OperationResult ShowError(Exception exception, Func<Task> afterCloseTask)
        {
            return ShowError(exception, -1, afterCloseTask);
        }

        public static OperationResult ShowError(Exception exception, int resultCode, Func<Task> afterCloseTask)
        {
            return new OperationResult(exception, resultCode, afterCloseTask);
        }

        /// <summary>
        /// The callback on the Action overloads is optional, so ShowInfo or ShowError with only a
        /// message binds here; the Func&lt;Task&gt; overloads require their callback.
        /// </summary>
        public static OperationResult ShowInfo(string message, Action afterCloseAction = null)
        {
            return ShowInfo(message, 0, afterCloseAction);
        }

        public static OperationResult ShowInfo(string message, int resultCode, Action afterCloseAction = null)
        {
            return new OperationResult(message, false, resultCode, afterCloseAction);
        }

        public static OperationResult ShowError(string message, Action afterCloseAction = null)
        {
            return ShowError(message, -1, afterCloseAction);
        }

        public static OperationResult ShowError(string message, int resultCode, Action afterCloseAction = null)
        {
            return new OperationResult(message, true, resultCode, afterCloseAction);
        }

        public static OperationResult ShowError(Exception exception, Action afterCloseAction = null)
        {
            return ShowError(exception, -1, afterCloseAction);
        }

        public static OperationResult ShowError(Exception exception, int resultCode, Action afterCloseAction = null)
        {
            return new OperationResult(exception, resultCode, afterCloseAction);
        }

        /// <summary>
        /// Empty message, no exception, not an error and code 0, so DisplayMessage is false.
        /// </summary>
        public static OperationResult NoMessage()
        {
            return new OperationResult(string.Empty, false, 0);
        }

        /// <summary>
        /// A whitespace-only message with no exception gives false; any non-null exception gives
        /// true whatever the message.
        /// </summary>
        public bool DisplayMessage => !string.IsNullOrWhiteSpace(Message) || Exception != null;
        public string Message { get; }
        public int ResultCode { get; }
        public Action AfterCloseAction { get; }
        public Func<Task> AfterCloseTask { get; }
        public bool IsError { get; }
        public Exception Exception { get; }
    }
}
