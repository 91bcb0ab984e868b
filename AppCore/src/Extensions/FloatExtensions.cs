/*
 * Compares floats with a fixed absolute tolerance, so values closer than 0.00001 count as equal.
 */
using System;
namespace AppCore.Extensions
{
    public static class FloatExtensions
    {
        private const float Epsilon = 0.00001f;

        public static bool EpsilonEquals(this float lhs, float rhs)
        {
            return Math.Abs(lhs - rhs) < Epsilon;
        }
    }
}
