using System;
using Newtonsoft.Json;
using System.Net;
using MibeRex.Responses;
using MibeRex.Entities;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MibeRex.Converters;
using MibeRex.Exceptions;

namespace MibeRex.Network
{
    /// <summary>
    /// REST API client that automatically resolves to and from C# objects and json strings.
    /// </summary>
    internal class JsonRestClient : IRestClient
    {
        private readonly string _applicationName;
        private readonly string _version;
        private readonly string _deviceId;
        private readonly Func<HttpClient> _httpClientFactory;
        private readonly ICircuitBreaker _circuitBreaker;
        private readonly bool _ownsClient;
        /// <summary>
        /// This is overwritten on every request and holds only the most recent check.
        /// </summary>
        private CircuitStatus _currentStatus;

        public JsonRestClient(
            string applicationName,
            string version,
            string deviceId,
            Func<HttpClient> httpClientFactory = null,
            ICircuitBreaker circuitBreaker = null)
        {
            this._applicationName = applicationName;
            _version = version;
            this._deviceId = deviceId;
            _circuitBreaker = circuitBreaker;
            // Without a factory, each request creates a new HttpClient.
            _ownsClient = httpClientFactory == null;
            _httpClientFactory = httpClientFactory ?? (() => new HttpClient());
        }

        /// <summary>
        /// Perform an asynchronous HTTP GET request to the specified uri.
        /// </summary>
        /// <typeparam name="TResponsePayload">The type of the response expected.</typeparam>
        /// <param name="url">The url to request.</param>
        /// <returns>The response from the REST API.</returns>
        public Task<Response<TResponsePayload>> GetAsync<TResponsePayload>(string url)
        {
            return MakeRequestAsync<TResponsePayload>(url, "GET");
        }

        /// <summary>
        /// Perform an asynchronous HTTP POST request to the specified uri.
        /// </summary>
        /// <typeparam name="TResponsePayload">The type of the response expected.</typeparam>
        /// <param name="url">The url to request.</param>
        /// <param name="payload">The json serialized as a string to be posted to the API.</param>
        /// <returns>The response from the REST API.</returns>
        public Task<Response<TResponsePayload>> PostAsync<TResponsePayload>(string url, object payload)
        {
            return MakeRequestAsync<TResponsePayload>(url, "POST", payload);
        }

        /// <summary>
        /// Perform an asynchronous HTTP DELETE request to the specified uri with specified payload to post.
        /// </summary>
        /// <typeparam name="TResponsePayload">The type of the response expected.</typeparam>
        /// <param name="url">The url to request.</param>
        /// <returns>The response from the REST API.</returns>
        public Task<Response<TResponsePayload>> DeleteAsync<TResponsePayload>(string url)
        {
            return MakeRequestAsync<TResponsePayload>(url, "DELETE");
        }

        /// <summary>
        /// Perform an asynchronous HTTP PUT request to the specified uri.
        /// </summary>
        /// <typeparam name="TResponsePayload">The type of the response expected.</typeparam>
        /// <param name="url">The url to request.</param>
        /// <param name="payload">The json serialized as a string to be posted to the API.</param>
        /// <returns>The response from the REST API.</returns>
        public Task<Response<TResponsePayload>> PutAsync<TResponsePayload>(string url, object payload)
        {
            return MakeRequestAsync<TResponsePayload>(url, "PUT", payload);
        }

        private void UpdateNetworkCircuitStatus()
        {
            // With no circuit breaker, the status is null and requests always proceed.
            _currentStatus = _circuitBreaker?.CheckCircuit();

            if (_currentStatus != null && _currentStatus.IsOpen)
            {
                // This throws before any network call is made, so an open circuit produces no
                // request.
                throw new NetworkCircuitBreakerException(_currentStatus.UserMessage);
            }
        }

        private async Task<Response<TResponsePayload>> MakeRequestAsync<TResponsePayload>(string url, string method, object payload = null)
        {
            // The circuit is checked first so a blocked request never builds a client.
            UpdateNetworkCircuitStatus();

            // Ignore leading slashes
            if (url.StartsWith("/"))
                url = url.Substring(1);

            // The url must be absolute after the leading slash is removed, or Uri throws.
            var uri = new Uri(url);

            // A fresh client per call means default headers added below do not pile up across
            // requests, as long as the factory does not reuse clients.
            var client = _httpClientFactory();

            // DELETE and PUT are tunnelled through POST, with the real verb carried in the
            // override header.
            if (method == "DELETE" || method == "PUT")
            {
                client.DefaultRequestHeaders.Add("X-HTTP-Method-Override", method);
                method = "POST";
            }

            client.DefaultRequestHeaders.Add("User-Agent", $"{_applicationName}/{_version}");
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            if (!string.IsNullOrWhiteSpace(_deviceId))
                client.DefaultRequestHeaders.Add("X-Device-Id", _deviceId);

            if (method == "POST")
            {
                // A null payload, for example from DELETE, serialises to "null" and is sent as the
                // body.
                var json = JsonConvert.SerializeObject(payload);
                var content = new StringContent(json);
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                using (_ownsClient ? client : null)
                using (var response = await client.PostAsync(uri, content))
                    return await ProcessResponse<TResponsePayload>(response);
            }
            else
            {
                using (_ownsClient ? client : null)
                using (var response = await client.GetAsync(uri))
                    return await ProcessResponse<TResponsePayload>(response);
            }
        }

        private async Task<Response<TResponsePayload>> ProcessResponse<TResponsePayload>(HttpResponseMessage response)
        {
            // The body is read before the status is checked, so the error paths can parse it.
            var asString = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                // The custom converters are applied only to successful payloads, not to error
                // bodies.
                return new Response<TResponsePayload>(JsonConvert.DeserializeObject<TResponsePayload>(asString, new MellaniaDateTimeConverter(), new DayOfWeekConverter()));
            }
            else if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // Only 400 responses are parsed for a server error body. A missing body or number
                // falls back to MellaniaInternalError.
                var error = JsonConvert.DeserializeObject<Entities.Error>(asString);
                var apiError = new ApiError(
                    (ErrorCode?) error?.Number ?? ErrorCode.MellaniaInternalError,
                    error?.Message,
                    response.RequestMessage.RequestUri,
                    response.RequestMessage.Method,
                    response.StatusCode);

                return new Response<TResponsePayload>(apiError);
            }
            else
            {
                // Any status other than success or 400 gives no message and a generic code.
                var apiError = new ApiError(
                    ErrorCode.MellaniaInternalError,
                    null,
                    response.RequestMessage.RequestUri,
                    response.RequestMessage.Method,
                    response.StatusCode);

                return new Response<TResponsePayload>(apiError);
            }
        }
    }
}
