namespace Daldarix.Common.Image
{
    using Daldarix.Common.Base.Types;
    using Daldarix.Exchange.Imaging.Types;

    /// <summary>
    /// Applies an operation to the colour of each pixel in a rectangle.
    /// </summary>
    public static class ImageTransformerPerColor
    {
        /// <summary>
        /// Changes one pixel's colour in place. Channels are floats: 0..1 for byte formats,
        /// unbounded for half-float and RGBE buffers.
        /// </summary>
        public delegate void PixelOperatorDelegate(ref float red, ref float green, ref float blue, ref float alpha);

        /// <summary>
        /// Runs the operation on the pixels from blpixel (inclusive) to trpixel (exclusive), in
        /// buffer rows from the top; byte formats clamp the results to 0..1.
        /// </summary>
        public static void ModifyPixels(ImageBuffer buffer, Int2 blpixel, Int2 trpixel, PixelOperatorDelegate operation)
        {
            float[] bgra = new float[4];
            for (int y = blpixel.y; y < trpixel.y; y++)
            {
                for (int x = blpixel.x; x < trpixel.x; x++)
                {
                    int index = y * buffer.Width + x;
                    PixelAccess.Read(buffer, index, bgra);
                    operation(ref bgra[2], ref bgra[1], ref bgra[0], ref bgra[3]);
                    PixelAccess.Write(buffer, index, bgra);
                }
            }
        }
    }
}
