/*
 * An HTTP message handler that times every request. SendAsync creates a new instrument service per
 * call, starts recording and forwards the request to the wrapped IHttpMessageHandler. In a finally
 * block it registers itself as the handler and ends recording, so a metric is published whether
 * the send succeeds, fails or throws.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace AppCore.Instrumentation
{
    public class InstrumentedHttpClientHandler : HttpMessageHandler
    {
        private IHttpMessageHandler _messageHandler;
        private InstrumentServiceFactory _instrumentFactory;

        public InstrumentedHttpClientHandler(IHttpMessageHandler messageHandler, InstrumentServiceFactory instrumentFactory)
        {
            _messageHandler = messageHandler;
            _instrumentFactory = instrumentFactory;
        }
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Stays false if Send throws, so an exception is recorded as a failure.
            var success = false;

            var instrumentService = _instrumentFactory.Create();
            try
            {
                instrumentService.BeginRecordingMetric();
                var result = await _messageHandler.Send(request, cancellationToken);
                success = result.IsSuccessStatusCode;
                return result;
            }
            finally
            {
                // Must run before EndRecordingMetric, which publishes through this handler.
                instrumentService.SetMessageHandler(this);
                instrumentService.EndRecordingMetric(success);
            }
        }
    }
}
