namespace Daldarix.Common.Image
{
    using Daldarix.Common.Base.Types;
    using Image = Daldarix.Exchange.Imaging.Types.Image;

    /// <summary>
    /// Swaps the red and blue channels (the first and third) of the pixels in a rectangle.
    /// </summary>
    public static class ImageTransformerFlipRB
    {
        /// <summary>
        /// Flips the pixels from blpixel (inclusive) to trpixel (exclusive), in buffer rows from the
        /// top.
        /// </summary>
        public static void FlipRB(Image image, Int2 blpixel, Int2 trpixel)
        {
            byte[] data = image.PrimaryImageBuffer.PixelData;
            int bytesPerPixel = image.PrimaryImageBuffer.BytesPerPixel;
            // One channel is a quarter of a pixel: a byte, or the two bytes of a half float.
            int channelBytes = bytesPerPixel / 4;
            for (int y = blpixel.y; y < trpixel.y; y++)
            {
                for (int x = blpixel.x; x < trpixel.x; x++)
                {
                    int offset = (y * image.Width + x) * bytesPerPixel;
                    for (int b = 0; b < channelBytes; b++)
                    {
                        byte first = data[offset + b];
                        data[offset + b] = data[offset + 2 * channelBytes + b];
                        data[offset + 2 * channelBytes + b] = first;
                    }
                }
            }
        }
    }
}
