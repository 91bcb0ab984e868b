/*
 * Times a block of work and publishes the result as a metric message when disposed. The stopwatch
 * starts in the constructor, so the measured span runs from construction to the first Dispose.
 */
using System;
using System.Diagnostics;
using AppCore.Instrumentation.Metrics;
using AppCore.Messaging.Messages;
using MvvmCross.Plugin.Messenger;

namespace AppCore.Instrumentation
{
	internal class MetricTimer : IDisposable
	{
		private readonly Func<long, TimedMetricBase> _metricCreator;
		private readonly Stopwatch _stopWatch;
		private bool _disposed;
		private readonly IMvxMessenger _messenger;

		public MetricTimer(IMvxMessenger messenger, Func<long, TimedMetricBase> metricCreator)
		{
			_messenger = messenger;
			_metricCreator = metricCreator;
			_stopWatch = new Stopwatch();
			_stopWatch.Start();
		}

		public void Dispose()
		{
			// Repeated Dispose calls publish nothing, so each timer yields at most one metric.
			if (_disposed) return;
			_disposed = true;

			if (_stopWatch == null) return;
			_stopWatch.Stop();
			// The caller's factory turns the elapsed milliseconds into the concrete metric type.
			// That metric's TimeOccurredUtc is therefore the end of the timed span.
			var metric = _metricCreator(_stopWatch.ElapsedMilliseconds);
			_messenger?.Publish(new MetricMessage(this, metric));
		}
	}
}
