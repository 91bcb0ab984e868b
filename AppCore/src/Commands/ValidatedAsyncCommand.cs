/*
 * Wraps an MvvmCross async command so that a validation callback runs before each execution.
 * Execution proceeds when no validator is given, when it returns null, or when the result is
 * valid. An invalid result skips the action and hands any error payload to the error callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppCore.Data.Entities;
using MvvmCross.Commands;

namespace AppCore.Commands
{
    public class ValidatedAsyncCommand<T> : MvxAsyncCommand<T>
    {
        private bool _hasExecuted = false;
        private Func<CommandValidationResult> _validate;
        private Action<UserMessagePayload> _onError;

        public ValidatedAsyncCommand(Func<T, CancellationToken, Task> execute, Func<CommandValidationResult> validate,
            Action<UserMessagePayload> onError, Func<T, bool> canExecute = null,
            bool allowConcurrentExecutions = false)
            : base(execute, canExecute, allowConcurrentExecutions)
        {
            _validate = validate;
            _onError = onError;
        }

        protected override async Task ExecuteAsyncImpl(object parameter)
        {
            // The validator is called on every execution rather than once, so it sees the state at
            // that moment.
            if (_validate != null)
            {
                var validationResult = _validate();
                if (validationResult != null && !validationResult.IsValid)
                {
                    // An invalid result always blocks execution; its error payload, if any, goes
                    // to the callback only, so without a callback the failure passes silently.
                    if (validationResult.ErrorPayload != null)
                    {
                        _onError?.Invoke(validationResult.ErrorPayload);
                    }
                }
                else
                {
                    // ConfigureAwait(true) resumes on the captured synchronization context after
                    // the base execution finishes.
                    await base.ExecuteAsyncImpl(parameter).ConfigureAwait(true);
                }
            }
            else
            {
                await base.ExecuteAsyncImpl(parameter).ConfigureAwait(true);
            }
        }
    }
}
