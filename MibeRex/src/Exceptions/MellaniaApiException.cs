using System;
using MibeRex.Responses;

namespace MibeRex.Exceptions
{
    /// <summary>
    /// Represent errors returned by the API.
    /// </summary>
    public class MellaniaApiException : Exception
    {
        /// <summary>
        /// The error model returned by the API.
        /// </summary>
        public ApiError Error { get; private set; }

        /// <summary>
        /// True for any 2XX error code.
        /// </summary>
        public bool IsCustomerFriendlyError => ((int) Error.Code / 100) == 2;

        /// <summary>
        /// Initializes an instance of MellaniaApiException with a specific API error.
        /// </summary>
        /// <param name="error">The model of the error as returned by the API.</param>
        public MellaniaApiException(ApiError error) : base(error.Message)
        {
            // The constructor dereferences error for the message, so a null error throws
            // NullReferenceException here.
            Error = error;
        }
    }
}
