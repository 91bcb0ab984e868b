/*
 * Pairs a display label with its TimeMode value.
 */
namespace MibeRex.Entities
{
    public class TimeModeInfo
    {
        public string Label { get; set; }

        public TimeMode Type { get; set; }
    }
}
