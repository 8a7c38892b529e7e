namespace Daldarix.Exchange.Imaging.Types
{
    /// <summary>
    /// The pixels of one image: width times height pixels in the layout given by Format, rows
    /// without padding.
    /// </summary>
    public class ImageBuffer
    {
        public ImageBuffer()
        {
        }

        /// <summary>
        /// Allocates zeroed pixel data for the given size and format.
        /// </summary>
        public ImageBuffer(ImageBufferFormat format, int width, int height)
        {
            Format = format;
            Width = width;
            Height = height;
            PixelData = new byte[width * height * GetBytesPerPixel(format)];
        }

        public ImageBufferFormat Format { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public byte[] PixelData { get; set; }

        internal int BytesPerPixel
        {
            get { return GetBytesPerPixel(Format); }
        }

        internal static int GetBytesPerPixel(ImageBufferFormat format)
        {
            return format == ImageBufferFormat.BGRA16F ? 8 : 4;
        }
    }
}
