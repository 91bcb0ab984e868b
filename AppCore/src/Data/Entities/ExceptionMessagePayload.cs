/*
 * Builds an alert payload from an exception and chooses the text the user sees. The base starts
 * with an empty message and the constructor then replaces it. UserFriendly holds for a
 * UserFacingException, a NetworkCircuitBreakerException, or a MellaniaApiException whose
 * IsCustomerFriendlyError is set; a null exception is not friendly. Friendly exceptions show their
 * own message, and all others show the localized "DefaultErrorMessage" resolved from the MvvmCross
 * container, which must be ready first.
 */
using System;
using AppCore.Data.Exceptions;
using MvvmCross;
using MvvmCross.Localization;
using MibeRex.Exceptions;

namespace AppCore.Data.Entities
{
    public class ExceptionMessagePayload : UserMessagePayload
    {
        public ExceptionMessagePayload(Exception exception, Action<int> action = null, Func<System.Threading.Tasks.Task> task = null, int id = DefaultId)
            : base(string.Empty, action, task, id)
        {
            Exception = exception;
            Message = UserFriendly ? Exception.Message : Mvx.IoCProvider.Resolve<IMvxLanguageBinder>().GetText("DefaultErrorMessage");
        }

        public Exception Exception { get; private set; }

        public bool UserFriendly =>
            Exception is UserFacingException ||
            Exception is NetworkCircuitBreakerException ||
            (Exception is MellaniaApiException oloApiException && oloApiException.IsCustomerFriendlyError);
    }
}
