/*
 * Holds the outcome of validating a command: a validity flag and, on failure, the user message
 * payload to show. The constructor is private, so the static Success and Failure factories are the
 * only way to create a result.
 */
using System;
using AppCore.Data.Entities;

namespace AppCore
{
    public class CommandValidationResult
    {
        public bool IsValid { get; private set; }

        public UserMessagePayload ErrorPayload { get; set; }

        /// <summary>
        /// Command result codes for a command stopped by invalid input or by a declined
        /// confirmation; both differ from ViewModelBase.NoError and GeneralError.
        /// </summary>
        public static class InvalidReason
        {
            public const int Input = -2;
            public const int Confirmation = -3;
        }

        CommandValidationResult()
        {
        }

        public static CommandValidationResult Success()
        {
            // A success carries no error payload.
            return new CommandValidationResult { IsValid = true };
        }

        /// <summary>
        /// onError may be null, and it is passed to the payload as given.
        /// </summary>
        public static CommandValidationResult Failure(string errorMessage, Action<int> onError = null)
        {
            return new CommandValidationResult
            {
                IsValid = false,
                ErrorPayload = new UserMessagePayload(errorMessage, onError)
            };
        }

        public static CommandValidationResult Failure(UserMessagePayload errorPayload)
        {
            return new CommandValidationResult
            {
                IsValid = false,
                ErrorPayload = errorPayload
            };
        }

        /// <summary>
        /// Builds a new failure that wraps the earlier result's payload together with an optional
        /// error callback.
        /// </summary>
        public static CommandValidationResult Failure(CommandValidationResult result, Action<int> onError = null)
        {
            return new CommandValidationResult
            {
                IsValid = false,
                ErrorPayload = new UserMessagePayload(result.ErrorPayload, onError)
            };
        }
    }
}
