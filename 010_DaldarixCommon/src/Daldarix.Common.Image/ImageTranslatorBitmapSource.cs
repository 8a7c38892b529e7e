/*
 * Builds a frozen WPF Bgra32 bitmap at the given dpi from an Image's primary buffer. Byte formats
 * hand their pixel array straight to BitmapSource.Create. Other formats are first rewritten pixel
 * by pixel into a new BGRA8 buffer through PixelAccess, which reads any format as four floats and
 * writes them back as bytes.
 */
namespace Daldarix.Common.Image
{
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Daldarix.Common.Interfaces.Progress;
    using Daldarix.Exchange.Imaging.Types;
    using Image = Daldarix.Exchange.Imaging.Types.Image;

    /// <summary>
    /// Turns images into frozen WPF bitmaps of 32-bit BGRA pixels.
    /// </summary>
    public class ImageTranslatorBitmapSource
    {
        /// <summary>
        /// Byte formats are copied as they are; half-float and RGBE pixels are clamped to 0..1.
        /// </summary>
        public BitmapSource Translate(Image image, IProgressState progressState, int dpi)
        {
            ImageBuffer buffer = image.PrimaryImageBuffer;
            byte[] pixels;
            if (buffer.Format == ImageBufferFormat.BGRA8 || buffer.Format == ImageBufferFormat.RgbBgra)
            {
                // There is no conversion here: the buffer's bytes are taken as four per pixel,
                // already in Bgra32 order.
                pixels = buffer.PixelData;
            }
            else
            {
                ImageBuffer bytes = new ImageBuffer(ImageBufferFormat.BGRA8, buffer.Width, buffer.Height);
                float[] bgra = new float[4];
                for (int i = 0; i < buffer.Width * buffer.Height; i++)
                {
                    PixelAccess.Read(buffer, i, bgra);
                    PixelAccess.Write(bytes, i, bgra);
                }
                pixels = bytes.PixelData;
            }

            BitmapSource result = BitmapSource.Create(buffer.Width, buffer.Height, dpi, dpi, PixelFormats.Bgra32, null,
                                                      pixels, buffer.Width * 4);
            // Freezing makes the bitmap read-only, so other threads can use it.
            result.Freeze();
            return result;
        }
    }
}
