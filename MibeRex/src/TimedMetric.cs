using System.Collections.Generic;

namespace MibeRex
{
    /// <summary>
    /// One timed measurement sent to the API's metrics endpoint.
    /// </summary>
    public class TimedMetric
    {
        public string Key { get; set; }

        public long Duration { get; set; }

        public List<string> Tags { get; set; }
    }
}
