using System;

namespace Daldarix.Common.Base.Maths
{
    /// <summary>
    /// Small numeric helpers.
    /// </summary>
    public static class MathHelpers
    {
        /// <summary>
        /// The tolerance below which two floating-point values count as equal.
        /// </summary>
        public const double Epsilon = 1e-6;

        public static bool DoubleEqual(double a, double b)
        {
            return Math.Abs(a - b) <= Epsilon * Math.Max(1.0, Math.Max(Math.Abs(a), Math.Abs(b)));
        }

        public static bool FloatingEqual(float a, float b)
        {
            return DoubleEqual(a, b);
        }

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static double Clamp(double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// Clamps a value into [min, max]; also called as an extension.
        /// </summary>
        public static float Clamp(this float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float DegreesToRadians(float degrees)
        {
            return degrees * (float)(Math.PI / 180.0);
        }
    }
}
