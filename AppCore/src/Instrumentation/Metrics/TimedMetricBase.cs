/*
 * Base for all timed metrics: the key and tags come from subclasses, and the timestamp and
 * duration are fixed when the object is built.
 */
using System;
using System.Collections.Generic;

namespace AppCore.Instrumentation.Metrics
{
	public abstract class TimedMetricBase
	{
		public abstract string KeyName { get; }
		public DateTime TimeOccurredUtc { get; }
		public long ElapsedMilliseconds { get; }

		public abstract IEnumerable<string> Tags { get; }

		protected TimedMetricBase(long elapsedMilliseconds)
		{
			// The timestamp is taken at construction, so a metric made when timing ends marks the
			// end of the interval, not its start.
			TimeOccurredUtc = DateTime.UtcNow;
			ElapsedMilliseconds = elapsedMilliseconds;
		}
	}
}
