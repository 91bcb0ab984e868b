/*
 * Describes one view model load under the "viewmodel_loads" key, tagged with the view model type
 * name and whether the load succeeded.
 */
using System;
using System.Collections.Generic;

namespace AppCore.Instrumentation.Metrics
{
	internal class ViewModelLoadTimeMetric : TimedMetricBase
	{
		public override string KeyName => "viewmodel_loads";
		public override IEnumerable<string> Tags => _tags;

		private readonly Type _viewModelType;
		private readonly bool _successful;
		private readonly IList<string> _tags;

		public ViewModelLoadTimeMetric(Type viewModelType, long elapsedMilliseconds, bool successful) : base(elapsedMilliseconds)
		{
			_viewModelType = viewModelType;
			_successful = successful;
			// For a successful load of MenuViewModel, the tags are "type:MenuViewModel" and
			// "successful:True".
			_tags = new List<string>
			{
				$"type:{_viewModelType.Name}",
				$"successful:{successful}"
			};
		}

		public override string ToString()
		{
			return $"[ViewModelLoadMetric: TimeOccurredUtc={TimeOccurredUtc} ViewModelType={_viewModelType}, ElapsedMilliseconds={ElapsedMilliseconds}, Successful={_successful}]";
		}
	}
}
