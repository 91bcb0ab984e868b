using System.Net;
using Newtonsoft.Json;
using System.IO;

namespace MibeRex.Network
{
    /// <summary>
    /// Extends web response for easier access to the response body.
    /// </summary>
    public static class HttpWebResponseExtensions
    {
        /// <summary>
        /// Gets a strongly typed result from the response body as a json string.
        /// </summary>
        /// <typeparam name="TResponseBody">The type to convert the json string into.</typeparam>
        /// <param name="response">The response instance from which to convert the response body.</param>
        /// <returns>the resolved json object from the response.</returns>
        public static TResponseBody GetResponseBody<TResponseBody>(this HttpWebResponse response)
        {
            // Both the stream and the reader are disposed after the body is read. The response can
            // therefore be read only once.
            using (Stream responseStream = response.GetResponseStream())
            using (var reader = new StreamReader(responseStream))
            {
                var asString = reader.ReadToEnd();
                // An empty body deserialises to the default of TResponseBody.
                return JsonConvert.DeserializeObject<TResponseBody>(asString);
            }
        }
    }
}
