/*
 * Describes one available delivery mode: its display label, its time modes and its mode value.
 */
using System.Collections.Generic;

namespace MibeRex.Entities
{
    public class DeliveryModeInfo
    {
        public string Label { get; set; }
        public IEnumerable<TimeMode> TimeModes { get; set; }
        public DeliveryMode Type { get; set; }
    }
}
