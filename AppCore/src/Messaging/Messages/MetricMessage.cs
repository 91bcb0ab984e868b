/*
 * A messenger message that hands a TimedMetricBase to subscribers; the value is set once, at
 * construction.
 */
using AppCore.Instrumentation.Metrics;
using MvvmCross.Plugin.Messenger;

namespace AppCore.Messaging.Messages
{
    public class MetricMessage : MvxMessage
    {
        public TimedMetricBase TimedMetric { get; }
        public MetricMessage(object sender, TimedMetricBase timedMetric) : base(sender)
        {
            TimedMetric = timedMetric;
        }
    }
}
