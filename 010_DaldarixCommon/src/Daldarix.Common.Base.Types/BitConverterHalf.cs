using System;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// IEEE 754 half-precision (16-bit) floats, as stored in half-float image buffers.
    /// </summary>
    public static class BitConverterHalf
    {
        /// <summary>
        /// The half float nearest to <paramref name="value"/> (round to nearest even), little-endian.
        /// Values beyond the half range become infinity; NaN stays NaN.
        /// </summary>
        public static byte[] GetBytes(float value)
        {
            var half = ToHalf(value);
            return new[] { (byte)(half & 0xFF), (byte)(half >> 8) };
        }

        /// <summary>
        /// The float a little-endian half float at <paramref name="startIndex"/> stands for.
        /// </summary>
        public static float ToSingle(byte[] value, int startIndex)
        {
            int half = value[startIndex] | (value[startIndex + 1] << 8);
            int sign = (half >> 15) & 1, exponent = (half >> 10) & 0x1F, mantissa = half & 0x3FF;
            float result;
            if (exponent == 0)
            {
                result = mantissa * (1f / (1 << 24));
            }
            else if (exponent == 31)
            {
                result = mantissa == 0 ? float.PositiveInfinity : float.NaN;
            }
            else
            {
                result = (float)((1024 + mantissa) * Math.Pow(2, exponent - 25));
            }

            return sign == 1 ? -result : result;
        }

        private static ushort ToHalf(float value)
        {
            var bits = BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
            var sign = (bits >> 16) & 0x8000;
            var exponent = (bits >> 23) & 0xFF;
            var mantissa = bits & 0x7FFFFF;
            if (exponent == 0xFF)
            {
                return (ushort)(sign | 0x7C00 | (mantissa != 0 ? 0x200 : 0));
            }

            var halfExponent = exponent - 127 + 15;
            if (halfExponent >= 31)
            {
                return (ushort)(sign | 0x7C00);
            }

            if (halfExponent <= 0)
            {
                // Subnormal half (or zero): shift the full mantissa down, rounding to nearest even.
                if (halfExponent < -10)
                {
                    return (ushort)sign;
                }

                mantissa |= 0x800000;
                var shift = 14 - halfExponent;
                var halfMantissa = mantissa >> shift;
                var rest = mantissa & ((1 << shift) - 1);
                var halfway = 1 << (shift - 1);
                if (rest > halfway || (rest == halfway && (halfMantissa & 1) != 0))
                {
                    halfMantissa++;
                }

                return (ushort)(sign | halfMantissa);
            }

            var result = (halfExponent << 10) | (mantissa >> 13);
            var remainder = mantissa & 0x1FFF;
            if (remainder > 0x1000 || (remainder == 0x1000 && (result & 1) != 0))
            {
                // May carry into the exponent, which is still the right rounding (up to infinity).
                result++;
            }

            return (ushort)(sign | result);
        }
    }
}
