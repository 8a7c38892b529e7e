namespace Daldarix.Common.Image
{
    using System;

    /// <summary>
    /// Converts raw pixel data between formats.
    /// </summary>
    public static class PixelDataConverter
    {
        /// <summary>
        /// Decodes RGBE pixels (red, green, blue mantissas and a shared exponent; value = mantissa *
        /// 2^(exponent - 136), exponent 0 is black) to 8-bit colour with opaque alpha, each channel
        /// clamped to [0, 1]. With rgbaOrder the bytes of a pixel are red, green, blue, alpha;
        /// otherwise blue, green, red, alpha (the memory order of a 32-bit ARGB value).
        /// </summary>
        public static byte[] RGBE8ToARGB8(byte[] rgbe, int width, int height, bool rgbaOrder)
        {
            var pixelCount = width * height;
            var result = new byte[pixelCount * 4];
            for (int i = 0; i < pixelCount; i++)
            {
                int offset = i * 4;
                byte exponent = rgbe[offset + 3];
                float scale = exponent == 0 ? 0f : (float)Math.Pow(2.0, exponent - 136);
                byte r = ToByte(rgbe[offset] * scale);
                byte g = ToByte(rgbe[offset + 1] * scale);
                byte b = ToByte(rgbe[offset + 2] * scale);
                result[offset] = rgbaOrder ? r : b;
                result[offset + 1] = g;
                result[offset + 2] = rgbaOrder ? b : r;
                result[offset + 3] = 255;
            }
            return result;
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Min(Math.Max(value, 0f), 1f) * 255f);
        }
    }
}
