namespace Daldarix.Common.Image
{
    using System;
    using Daldarix.Common.Base.Types;
    using Daldarix.Exchange.Imaging.Types;

    /// <summary>
    /// Reads and writes one pixel of any buffer format as four floats in blue, green, red, alpha
    /// order, so the transformers work on every format the same way.
    /// </summary>
    internal static class PixelAccess
    {
        /// <summary>
        /// Where a blue, green, red or alpha channel lies in a half-float pixel, which holds red,
        /// green, blue, alpha as the render output composer writes it.
        /// </summary>
        private static int HalfFloatChannel(int bgraChannel) => bgraChannel == 3 ? 3 : 2 - bgraChannel;

        public static void Read(ImageBuffer buffer, int pixelIndex, float[] bgra)
        {
            byte[] data = buffer.PixelData;
            switch (buffer.Format)
            {
                case ImageBufferFormat.BGRA16F:
                    int offset16 = pixelIndex * 8;
                    for (int c = 0; c < 4; c++)
                    {
                        bgra[c] = BitConverterHalf.ToSingle(data, offset16 + HalfFloatChannel(c) * 2);
                    }
                    break;
                case ImageBufferFormat.RgbRGBE:
                    int offsetE = pixelIndex * 4;
                    byte exponent = data[offsetE + 3];
                    float scale = exponent == 0 ? 0f : (float)Math.Pow(2.0, exponent - 136);
                    bgra[0] = data[offsetE + 2] * scale;
                    bgra[1] = data[offsetE + 1] * scale;
                    bgra[2] = data[offsetE] * scale;
                    bgra[3] = 1f;
                    break;
                default:
                    int offset8 = pixelIndex * 4;
                    for (int c = 0; c < 4; c++)
                    {
                        bgra[c] = data[offset8 + c] / 255f;
                    }
                    break;
            }
        }

        public static void Write(ImageBuffer buffer, int pixelIndex, float[] bgra)
        {
            byte[] data = buffer.PixelData;
            switch (buffer.Format)
            {
                case ImageBufferFormat.BGRA16F:
                    int offset16 = pixelIndex * 8;
                    for (int c = 0; c < 4; c++)
                    {
                        BitConverterHalf.GetBytes(bgra[c]).CopyTo(data, offset16 + HalfFloatChannel(c) * 2);
                    }
                    break;
                case ImageBufferFormat.RgbRGBE:
                    int offsetE = pixelIndex * 4;
                    float max = Math.Max(bgra[0], Math.Max(bgra[1], bgra[2]));
                    if (max < 1e-32f)
                    {
                        data[offsetE] = data[offsetE + 1] = data[offsetE + 2] = data[offsetE + 3] = 0;
                        break;
                    }
                    // The shared exponent makes the largest channel's mantissa fall in 128..255.
                    int exponent = (int)Math.Floor(Math.Log(max, 2.0)) + 1;
                    float scale = (float)Math.Pow(2.0, 8 - exponent);
                    data[offsetE] = (byte)Math.Min(255f, bgra[2] * scale);
                    data[offsetE + 1] = (byte)Math.Min(255f, bgra[1] * scale);
                    data[offsetE + 2] = (byte)Math.Min(255f, bgra[0] * scale);
                    data[offsetE + 3] = (byte)(exponent + 128);
                    break;
                default:
                    int offset8 = pixelIndex * 4;
                    for (int c = 0; c < 4; c++)
                    {
                        data[offset8 + c] = Colors.FloatToByte(bgra[c]);
                    }
                    break;
            }
        }
    }
}
