/*
 * Declares the beginning and end of metric recording, with a success flag, and handler assignment.
 */
using System.Net.Http;

namespace AppCore.Instrumentation
{
    public interface IInstrumentService
    {
        void BeginRecordingMetric();
        void EndRecordingMetric(bool success);
        void SetMessageHandler(HttpMessageHandler handler);
    }
}
