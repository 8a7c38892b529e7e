using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Utilities
{
    /// <summary>
    /// Flips texture pixel arrays. The values per pixel follow from the array length, so RGBA floats,
    /// 8 bit RGBA and half float RGBA bytes are handled alike.
    /// </summary>
    public static class StellarTextureUtils
    {
        /// <summary>
        /// Reverses the row order (top row last).
        /// </summary>
        public static float[] FlipVertical(int width, int height, float[] data) => FlipRows(width, height, data);

        public static byte[] FlipVertical(int width, int height, byte[] data) => FlipRows(width, height, data);

        /// <summary>
        /// Mirrors every row (left column last).
        /// </summary>
        public static float[] FlipHorizontal(int width, int height, float[] data) => FlipColumns(width, height, data);

        public static byte[] FlipHorizontal(int width, int height, byte[] data) => FlipColumns(width, height, data);

        private static T[] FlipRows<T>(int width, int height, T[] data)
        {
            var result = new T[data.Length];
            var rowLength = data.Length / Math.Max(1, height);
            for (var y = 0; y < height; y++)
            {
                Array.Copy(data, y * rowLength, result, (height - 1 - y) * rowLength, rowLength);
            }

            return result;
        }

        private static T[] FlipColumns<T>(int width, int height, T[] data)
        {
            var result = new T[data.Length];
            var pixelLength = data.Length / Math.Max(1, width * height);
            var rowLength = pixelLength * width;
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    Array.Copy(data, y * rowLength + x * pixelLength, result, y * rowLength + (width - 1 - x) * pixelLength, pixelLength);
                }
            }

            return result;
        }
    }
}
