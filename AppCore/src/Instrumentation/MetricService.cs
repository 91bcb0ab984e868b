/*
 * Collects timed metrics in a thread-safe queue and uploads them in batches. The upload runs on a
 * background loop every 30 seconds and once more, synchronously, on Dispose. Log only enqueues.
 * Flush drains the queue, discards batches made up only of metrics-upload call timings, and drops
 * metrics older than five minutes. It sends the rest under the "apps" source and requeues
 * everything it drained if anything throws. The _isSyncing flag is shared between the loop and
 * Dispose: clearing it ends the loop and turns off unforced flushes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppCore.Instrumentation.Metrics;
using AppCore.Logging;
using MibeRex;

namespace AppCore.Instrumentation
{
	public class MetricService : IMetricService, IDisposable
	{
		private const int MillisecondsPerSecond = 1000;
		private const int FlushWindowMinutes = 5;
		/// <summary>
		/// The delay between flushes: 30 × 1000 = 30000 milliseconds, i.e. 30 seconds.
		/// </summary>
		private const int FlushIntervalMilliseconds = 30 * MillisecondsPerSecond;
		private const string MetricSource = "apps";

		private readonly IClock _clock;
		private readonly ILogger _logger;
		private readonly IOloClient _oloClient;
		private readonly ConcurrentQueue<TimedMetricBase> _timedMetrics = new ConcurrentQueue<TimedMetricBase>();
		private bool _isSyncing = true;

		public MetricService(IClock clock, ILogger logger, IOloClient oloClient)
		{
			_clock = clock;
			_logger = logger;
			_oloClient = oloClient;
			// The loop starts as soon as the service is built; the first flush happens one
			// interval later.
			StartSyncing();
		}

		public void Log(TimedMetricBase timedMetric)
		{
			LogTrace($"logging timed metric {timedMetric}");
			_timedMetrics.Enqueue(timedMetric);
		}

		private void StartSyncing()
		{
			Task.Run(async () =>
			{
				while (_isSyncing)
				{
					// The delay comes before the flush, so after Dispose the loop still finishes
					// its current wait, and its next Flush then does nothing.
					await Task.Delay(FlushIntervalMilliseconds).ConfigureAwait(false);
					await Flush().ConfigureAwait(false);
				}
			});
		}

		internal async Task Flush(bool forced = false)
		{
			if (forced || _isSyncing)
			{
				if (_timedMetrics == null || _oloClient == null || _clock == null) return;
				var metrics = new List<TimedMetricBase>();

				try
				{
					// Only what is queued at this moment is taken. Metrics logged during the
					// upload wait for the next flush.
					while (_timedMetrics.TryDequeue(out TimedMetricBase queuedMetric))
					{
						metrics.Add(queuedMetric);
					}

					LogTrace($"Flush called for {metrics.Count()} metric(s)");
					if (metrics.Any())
					{
						// first check if this is just a retrying situation where we only have
						// traces for the metrics api calls, and drop them if so
						var logMetricsCalls = metrics.Where(metric => (metric as ApiCallTimedMetric)?.IsLogMetricsCall ?? false);
						// A batch containing only metrics-upload timings is discarded, not
						// requeued, which keeps uploads from producing endless uploads of their
						// own timings. If any other metric is present, the upload timings are sent
						// along with it.
						if (metrics.Except(logMetricsCalls).Any())
						{
							// The cutoff comes from the injected clock, while TimeOccurredUtc
							// comes from DateTime.UtcNow. If the clock reads 12:10, anything
							// recorded before 12:05 is dropped.
							var dropMetricsBeforeUtc = _clock.UtcTimeNow.AddMinutes(-FlushWindowMinutes);
							var droppedCount = metrics.RemoveAll(metric => metric.TimeOccurredUtc < dropMetricsBeforeUtc);
							if (droppedCount > 0)
								LogTrace($"Dropped {droppedCount} old metric(s)");

							if (metrics.Any())
							{
								LogTrace($"Flushing {metrics.Count()} metric(s)");
								var apiMetrics = metrics.Select(metric => new TimedMetric
								{
									Key = metric.KeyName,
									Duration = metric.ElapsedMilliseconds,
									Tags = metric.Tags?.ToList() ?? Enumerable.Empty<string>().ToList()
								}).ToList();

								// If this throws, the catch requeues the batch. Requeued metrics
								// keep their original timestamps, so repeated failures age them
								// out after five minutes.
								await _oloClient?.LogMetrics(MetricSource, apiMetrics);
								LogTrace($"Successfully flushed {metrics.Count()} metric(s)");
							}
						}
					}
				}
				catch (Exception ex)
				{
					LogTrace("Error flushing metrics, adding them back to the queue");
					_logger?.Error(ex, null);
					foreach (var metric in metrics)
						_timedMetrics.Enqueue(metric);
				}
			}
		}

		public void Dispose()
		{
			_isSyncing = false;
			LogTrace("Disposing, doing one last flush");
			// Forced bypasses the _isSyncing check, and Wait blocks disposal until the final
			// upload finishes or fails.
			Task.Run(() => Flush(true)).Wait();
		}

		private void LogTrace(string message)
		{
			_logger?.Trace($"({_clock?.UtcTimeNow}): [MetricService] {message}");
		}
	}
}
