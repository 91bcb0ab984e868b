/*
 * Declares logging of timed metrics in a disposable service.
 */
using AppCore.Instrumentation.Metrics;
using System;
using System.Net.Http;

namespace AppCore.Instrumentation
{
    public interface IMetricService : IDisposable
    {
        void Log(TimedMetricBase timedMetric);
    }
}
