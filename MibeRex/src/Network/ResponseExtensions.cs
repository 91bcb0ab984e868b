/*
 * Unwraps awaited API responses for callers. An error in the response becomes a thrown
 * MellaniaApiException carrying that error; otherwise the payload is returned as is or passed
 * through a caller-supplied unwrapper function.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MibeRex.Exceptions;
using MibeRex.Responses;
using MibeRex.Entities;

namespace MibeRex.Network
{
    internal static class ResponseExtensions
    {
        /// <summary>
        /// Turns an error response into a thrown MellaniaApiException, otherwise returns the
        /// payload, which may be null.
        /// </summary>
        public static async Task<TPayload> Process<TPayload>(this Task<Response<TPayload>> responseTask)
        {
            var response = await responseTask;

            if (response.Error != null)
                throw new MellaniaApiException(response.Error);

            return response.Payload;
        }

        /// <summary>
        /// The unwrapper runs even when the payload is null, so it must accept a null argument.
        /// </summary>
        public static async Task<TResponse> Process<TPayload, TResponse>(this Task<Response<TPayload>> responseTask, Func<TPayload, TResponse> unwrapper)
        {
            var response = await responseTask;

            if (response.Error != null)
                throw new MellaniaApiException(response.Error);

            return unwrapper(response.Payload);
        }
    }
}
