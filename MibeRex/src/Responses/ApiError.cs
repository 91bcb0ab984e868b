using System;
using System.Net;
using System.Net.Http;

namespace MibeRex.Responses
{
    /// <summary>
    /// Wrapper model that provides error reporting from the API.
    /// </summary>
    public class ApiError
    {
        /// <summary>
        /// A known error code from the API.
        /// </summary>
        public ErrorCode Code { get; private set; }

        /// <summary>
        /// A programmer friendly error message from the API.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// The resource from which the request was made when the error occurred.
        /// </summary>
        public Uri RequestUri { get; set; }

        /// <summary>
        /// The request method used when the error occurred.
        /// </summary>
        public HttpMethod RequestMethod { get; set; }

        /// <summary>
        /// The response status from the API when the error occurred.
        /// </summary>
        public HttpStatusCode ResponseStatus { get; set; }

        /// <summary>
        /// Initializes an instance of ApiError.
        /// </summary>
        /// <param name="code">A known error code from the API.</param>
        /// <param name="message">An error message to display to the developer debugging an integration.</param>
        /// <param name="requestUri">The uri to which the request was made when the error occurred in the API.</param>
        /// <param name="requestMethod">The helper used to make the API request when the error came up.</param>
        /// <param name="responseStatus">The response status code of the API when the error occurred.</param>
        public ApiError(
            ErrorCode code,
            string message,
            Uri requestUri,
            HttpMethod requestMethod,
            HttpStatusCode responseStatus)
        {
            // Code and Message are fixed after construction, while the request and response
            // details stay settable.
            Code = code;
            Message = message;
            RequestUri = requestUri;
            RequestMethod = requestMethod;
            ResponseStatus = responseStatus;
        }
    }
}
