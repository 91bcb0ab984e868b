/*
 * Holds shared integer constants, with -1 marking no index, plus rounding directions.
 */
namespace AppCore.Extensions
{
    public static class Constants
    {
        public const int SingleOffset = 1;

        public const int InvalidIndex = -1;
    }

    public enum RoundingMode
    {
        Up,
        Down,
        Auto
    }
}
