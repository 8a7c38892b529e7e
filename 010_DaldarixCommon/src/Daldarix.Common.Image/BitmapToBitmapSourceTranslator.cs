/*
 * Converts pixels both ways between WPF BitmapSource and GDI+ Bitmap, and always passes them
 * through a packed BGRA byte array of width*4 bytes per row. The result is stamped with the given
 * dpi. The two sides can share one array because GDI+ Format32bppArgb stores each pixel's bytes as
 * blue, green, red, alpha, the same order as WPF Bgra32.
 */
namespace Daldarix.Common.Image
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Daldarix.Common.Interfaces.Progress;

    /// <summary>
    /// Converts between GDI+ bitmaps and WPF bitmaps through 32-bit BGRA pixels.
    /// </summary>
    public class BitmapToBitmapSourceTranslator
    {
        public Bitmap Translate(BitmapSource source, IProgressState progressState, int dpi)
        {
            // Other formats are converted first, so that CopyPixels yields four bytes per pixel in
            // Bgra32 order.
            BitmapSource bgra = source.Format == PixelFormats.Bgra32
                ? source
                : new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            int width = bgra.PixelWidth;
            int height = bgra.PixelHeight;
            byte[] pixels = new byte[width * height * 4];
            // A stride of width*4 packs the rows with no padding; for example, width 3 and height
            // 2 give 24 bytes, with row 1 starting at byte 12.
            bgra.CopyPixels(pixels, width * 4, 0);

            Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly,
                                              System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
            {
                // Rows are copied one at a time because the bitmap's Stride may differ from the
                // array's packed width*4.
                Marshal.Copy(pixels, y * width * 4, data.Scan0 + y * data.Stride, width * 4);
            }
            bitmap.UnlockBits(data);
            bitmap.SetResolution(dpi, dpi);
            return bitmap;
        }

        public BitmapSource Translate(Bitmap bitmap, IProgressState progressState, int dpi)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            byte[] pixels = new byte[width * height * 4];
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly,
                                              System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width * 4, width * 4);
            }
            bitmap.UnlockBits(data);

            BitmapSource result = BitmapSource.Create(width, height, dpi, dpi, PixelFormats.Bgra32, null, pixels, width * 4);
            result.Freeze();
            return result;
        }
    }
}
