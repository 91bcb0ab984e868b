/*
 * Describes one timed API call under the "api_calls" key. Its tags name the type and method and
 * record success. MetricService uses IsLogMetricsCall to recognize timings of its own uploads.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MibeRex;

namespace AppCore.Instrumentation.Metrics
{
	public class ApiCallTimedMetric : TimedMetricBase
	{
		private readonly Type _sourceType;
		private readonly MethodBase _method;
		private readonly bool _successful;
		private readonly IList<string> _tags;
		public override string KeyName => "api_calls";
		public override IEnumerable<string> Tags => _tags;

		/// <summary>
		/// This is true only for the client class's "LogMetrics" method, the call MetricService
		/// makes when it uploads.
		/// </summary>
		internal bool IsLogMetricsCall => _sourceType == typeof(OloClient) && _method.Name == "LogMetrics";

		public ApiCallTimedMetric(Type sourceType, MethodBase method, long elapsedMilliseconds, bool successful) :
			base(elapsedMilliseconds)
		{
			_sourceType = sourceType;
			_method = method;
			_successful = successful;
			// For type Foo, method GetMenu and a successful call, the tags are "call:Foo_GetMenu"
			// and "successful:True".
			_tags = new List<string>
			{
				$"call:{_sourceType.Name}_{_method.Name}",
				$"successful:{successful}"
			};
		}

		public override string ToString()
		{
			return
				$"[ApiCallMetric: TimeOccurredUtc={TimeOccurredUtc} SourceType={_sourceType.Name}, Method={_method.Name}, ElapsedMilliseconds={ElapsedMilliseconds}, Successful={_successful}]";
		}
	}
}
