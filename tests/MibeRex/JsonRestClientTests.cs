/*
 * Checks JsonRestClient against a local HTTP listener that answers one request. Serve binds a free
 * loopback port, replies with a fixed status and body, and hands back what the client sent. Each
 * test then checks the mapped result or the MellaniaApiException, and where needed the raw
 * request. The last test uses a circuit breaker stub that reports an open circuit, so it needs no
 * listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MibeRex.Entities;
using MibeRex.Exceptions;
using MibeRex.Network;
using MibeRex.Responses;
using Xunit;

namespace Tests.MibeRex
{
    public class JsonRestClientTests
    {
        /// <summary>Answers one request on a free loopback port with the given status and body.</summary>
        private static (string url, Task<(HttpListenerRequest request, string body)> request) Serve(int status, string body)
        {
            // Binding port 0 lets the OS pick a free port. The probe is stopped at once so that
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            var url = $"http://127.0.0.1:{port}/";
            var listener = new HttpListener();
            // HttpListener prefixes must end in a slash, so the URL carries one and callers append
            // paths after it.
            listener.Prefixes.Add(url);
            listener.Start();
            var request = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                // The body is read before replying so the test can compare the exact JSON that the
                // client serialized.
                var received = new StreamReader(context.Request.InputStream).ReadToEnd();
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                // The listener stops after the first request, so each Serve answers only one call.
                // Awaiting the returned task yields that request and its body.
                listener.Stop();
                return (context.Request, received);
            });
            return (url, request);
        }

        [Fact]
        public async Task SuccessBodyMapsToPayloadAndPutIsTunnelledThroughPost()
        {
            var (url, request) = Serve(200, "{\"firstname\":\"Ada\",\"authtoken\":\"t1\"}");
            var client = new JsonRestClient("app", "1.0", "device-1");

            var user = await client.PutAsync<User>("/" + url + "users/me", new { firstname = "Ada" }).Process();

            Assert.Equal("Ada", user.FirstName);
            Assert.Equal("t1", user.AuthToken);
            // Awaiting here, after Process has returned, gives the request the server saw. PUT
            // arrives as a POST whose override header names PUT, and the device id from the
            // constructor travels as a header.
            var (seen, body) = await request;
            Assert.Equal("POST", seen.HttpMethod);
            Assert.Equal("PUT", seen.Headers["X-HTTP-Method-Override"]);
            Assert.Equal("device-1", seen.Headers["X-Device-Id"]);
            Assert.Equal("{\"firstname\":\"Ada\"}", body);
        }

        [Fact]
        public async Task BadRequestBodyReachesCallerAsApiException()
        {
            // The num field of the error body selects the ErrorCode, and message becomes the
            // exception message. The 400 status is kept on the error.
            var (url, _) = Serve(400, "{\"num\":204,\"message\":\"The CVV is not valid.\"}");
            var client = new JsonRestClient("app", "1.0", null);

            var error = await Assert.ThrowsAsync<MellaniaApiException>(() => client.GetAsync<User>(url + "users/me").Process());

            Assert.Equal(ErrorCode.CreditCardInvalidCvv, error.Error.Code);
            Assert.Equal("The CVV is not valid.", error.Message);
            Assert.Equal(HttpStatusCode.BadRequest, error.Error.ResponseStatus);
            Assert.True(error.IsCustomerFriendlyError);
        }

        [Fact]
        public async Task OtherFailureGivesInternalErrorWithoutMessage()
        {
            // With a 500 status and a plain-text body, the expected outcome is the internal error
            // code without the customer-friendly flag.
            var (url, _) = Serve(500, "boom");
            var client = new JsonRestClient("app", "1.0", null);

            var error = await Assert.ThrowsAsync<MellaniaApiException>(() => client.GetAsync<User>(url).Process());

            Assert.Equal(ErrorCode.MellaniaInternalError, error.Error.Code);
            Assert.False(error.IsCustomerFriendlyError);
        }

        private class OpenCircuit : ICircuitBreaker
        {
            /// <summary>
            /// Reports an open circuit with a fixed reason, which the client should surface as the
            /// exception message.
            /// </summary>
            public CircuitStatus CheckCircuit() => CircuitStatus.Open("No network");
        }

        [Fact]
        public async Task OpenCircuitRefusesBeforeAnyRequest()
        {
            // The HttpClient factory throws, so any attempt to build a client before checking the
            // circuit would fail with InvalidOperationException. GetAsync itself must throw, so
            // Process is never called.
            var client = new JsonRestClient("app", "1.0", null, () => throw new InvalidOperationException("no client"), new OpenCircuit());

            var error = await Assert.ThrowsAsync<NetworkCircuitBreakerException>(() => client.GetAsync<User>("http://127.0.0.1:1/"));

            Assert.Equal("No network", error.Message);
        }
    }
}
