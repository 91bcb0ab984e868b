/*
 * Filters exceptions and sends the ones worth keeping to an error store, with added context. Error
 * first asks ShouldStoreError. If the answer is yes, it adds the current basket id and, for a
 * MellaniaApiException, the API error details, then stores the exception with the tag "Safe".
 * Trace does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AppCore.Data.Exceptions;
using AppCore.Extensions;
using AppCore.Services;
using MibeRex.Exceptions;

namespace AppCore.Logging
{
    public class Logger : ILogger
    {
        readonly IErrorStore _errorStore;
        readonly IStateManager _stateManager;

        /// <summary>
        /// ShouldStoreError casts the numeric WebException status to this enum, so each member's
        /// position must match the WebExceptionStatus value of the same name.
        /// </summary>
        private enum FullWebExceptionStatus
        {
            Success,
            NameResolutionFailure,
            ConnectFailure,
            ReceiveFailure,
            SendFailure,
            PipelineFailure,
            RequestCanceled,
            ProtocolError,
            ConnectionClosed,
            TrustFailure,
            SecureChannelFailure,
            ServerProtocolViolation,
            KeepAliveFailure,
            Pending,
            Timeout,
            ProxyNameResolutionFailure,
            UnknownError,
            MessageLengthLimitExceeded,
            CacheEntryNotFound,
            RequestProhibitedByCachePolicy,
            RequestProhibitedByProxy
        }

        public Logger(IErrorStore errorStore, IStateManager stateManager)
        {
            _errorStore = errorStore;
            _stateManager = stateManager;
        }

        public void Error(Exception ex, IDictionary customData = null)
        {
            if (ShouldStoreError(ex))
            {
                // When the caller passes no dictionary, a new one is created. With a caller's
                // dictionary, Add throws if it already holds any key added below, such as
                // "Basket".
                customData = customData ?? new Dictionary<string, string>();

                // The basket id is added only while a basket exists.
                if (_stateManager.CurrentBasket != null)
                    customData.Add("Basket", _stateManager.CurrentBasket.Id);

                MellaniaApiException oloApiEx = ex as MellaniaApiException;
                if (oloApiEx != null)
                {
                    customData.Add("API Error Code", oloApiEx.Error.Code.ToString());
                    customData.Add("API Error Message", oloApiEx.Error.Message);
                    customData.Add("Request URI", oloApiEx.Error.RequestUri.ToString());
                    customData.Add("Request Method", oloApiEx.Error.RequestMethod.ToString());
                    customData.Add("Response Status", oloApiEx.Error.ResponseStatus.ToString());
                }

                _errorStore.Store(ex, customData, new List<string> { "Safe" });
            }
        }

        /// <summary>
        /// Decides whether an exception is stored. Task cancellations, user-facing exceptions and
        /// circuit-breaker exceptions are never stored. API errors are stored only when the code is
        /// at most 100, so 100 is stored and 101 is not. Web errors are stored unless they come
        /// from name resolution or connection failures. Everything else is stored.
        /// </summary>
        bool ShouldStoreError(Exception ex)
        {
            if (ex is TaskCanceledException ||
                ex is UserFacingException ||
                ex is MibeRex.Exceptions.NetworkCircuitBreakerException)
                return false;

            if (ex is MellaniaApiException)
                return (int)((MellaniaApiException)ex).Error.Code <= 100;

            if (ex is WebException)
                return !((FullWebExceptionStatus)((WebException)ex).Status)
                    .In(FullWebExceptionStatus.NameResolutionFailure,
                        FullWebExceptionStatus.ConnectFailure);

            // Recurses into the inner exceptions, so nested aggregates are judged by their leaves.
            // An aggregate with no inner exceptions returns false.
            if (ex is AggregateException) // For task.WhenAll
                return ((AggregateException)ex).InnerExceptions.Any(ShouldStoreError);

            return true;
        }

        public void Trace(string message)
        {
        }
    }
}
