/*
 * Describes one timed repository call under the "database_calls" key, with one tag made of the
 * repository type name and the method name.
 */
using System;
using System.Collections.Generic;

namespace AppCore.Instrumentation.Metrics
{
	internal class DatabaseTimedMetric : TimedMetricBase
	{
		public override string KeyName => "database_calls";
		public override IEnumerable<string> Tags => _tags;

		private readonly Type _repositoryType;
		private readonly string _methodName;
		private readonly IList<string> _tags;

		public DatabaseTimedMetric(Type repositoryType, string methodName, long elapsedMilliseconds) : base(elapsedMilliseconds)
		{
			_repositoryType = repositoryType;
			_methodName = methodName;
			// The tag uses the short type name, while ToString prints the type's full name.
			_tags = new List<string>
			{
				$"call:{_repositoryType.Name}_{_methodName}"
			};
		}

		public override string ToString()
		{
			return $"[RepositoryMetric: TimeOccurredUtc={TimeOccurredUtc} RepositoryType={_repositoryType}, MethodName={_methodName}, ElapsedMilliseconds={ElapsedMilliseconds}]";
		}
	}
}
