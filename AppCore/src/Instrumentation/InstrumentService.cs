/*
 * Times a single operation and publishes the result as a metric. BeginRecordingMetric captures a
 * stack trace and starts a stopwatch. EndRecordingMetric stops the stopwatch and passes the trace,
 * the elapsed milliseconds and the success flag to PublishMetric on the stored handler, together
 * with the messenger. SetMessageHandler has to be called before EndRecordingMetric, and each
 * instance records one metric at a time.
 */
using AppCore.Extensions;
using AppCore.Instrumentation.Diagnostics;
using MvvmCross.Plugin.Messenger;
using System.Diagnostics;
using System.Net.Http;

namespace AppCore.Instrumentation
{
    public class InstrumentService : IInstrumentService
    {
        IMvxMessenger _messenger;
        IStackTraceProvider _stackTraceProvider;

        IStackTrace _currentStackTrace;
        Stopwatch _currentStopWatch;
        bool _isRecording;
        HttpMessageHandler _handler;

        public InstrumentService(IMvxMessenger messenger, IStackTraceProvider stackTraceProvider)
        {
            _messenger = messenger;
            _stackTraceProvider = stackTraceProvider;
        }

        public void BeginRecordingMetric()
        {
            // A second Begin without an End in between throws, because the trace and stopwatch
            // fields hold only one measurement.
            if (_isRecording)
                throw new System.Exception($"Already recording a metric!");

            _currentStackTrace = _stackTraceProvider.GetStackTrace();
            _isRecording = true;
            _currentStopWatch = Stopwatch.StartNew();
        }

        public void EndRecordingMetric(bool success)
        {
            // Needs BeginRecordingMetric to have run first, because the stopwatch is created
            // there.
            _currentStopWatch.Stop();
            _isRecording = false;

            // _handler must already have been set through SetMessageHandler.
            _handler.PublishMetric(_messenger, _currentStackTrace, _currentStopWatch.ElapsedMilliseconds, success);
        }

        public void SetMessageHandler(HttpMessageHandler handler)
        {
            _handler = handler;
        }
    }

}
