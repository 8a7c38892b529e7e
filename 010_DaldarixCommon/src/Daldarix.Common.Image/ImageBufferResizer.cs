namespace Daldarix.Common.Image
{
    using Daldarix.Common.Interfaces.Progress;
    using Daldarix.Exchange.Imaging.Types;

    /// <summary>
    /// Resizes pixel buffers by picking the nearest source pixel, keeping their format.
    /// </summary>
    public static class ImageBufferResizer
    {
        /// <summary>
        /// A new buffer of the given size, each pixel copied from the source pixel under its
        /// centre; progress is reported per row.
        /// </summary>
        public static ImageBuffer ResizeBySampling(ImageBuffer source, int width, int height, IProgressState progressState)
        {
            ImageBuffer result = new ImageBuffer(source.Format, width, height);
            int bytesPerPixel = source.BytesPerPixel;
            using (ProgressTask task = progressState.CreateTask(1f))
            {
                for (int y = 0; y < height; y++)
                {
                    int sy = (2 * y + 1) * source.Height / (2 * height);
                    for (int x = 0; x < width; x++)
                    {
                        int sx = (2 * x + 1) * source.Width / (2 * width);
                        System.Buffer.BlockCopy(source.PixelData, (sy * source.Width + sx) * bytesPerPixel,
                                                result.PixelData, (y * width + x) * bytesPerPixel, bytesPerPixel);
                    }
                    task.SetProgress((float)(y + 1) / height);
                }
            }
            return result;
        }
    }
}
