/*
 * Loads an image file through GDI+ and copies its pixels into a BGRA8 ImageBuffer wrapped in an
 * Image. LoadImage decodes the file and FromBitmap does the copy, and the Bitmap is disposed only
 * after the copy ends.
 */
namespace Daldarix.Common.Image
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using Daldarix.Common.Interfaces.Image;
    using Daldarix.Common.Interfaces.Progress;
    using Daldarix.Exchange.Imaging.Types;

    /// <summary>
    /// Loads image files (the formats GDI+ reads) into BGRA8 images, rows top-down.
    /// </summary>
    public class ImageManager : IImageManager
    {
        public Exchange.Imaging.Types.Image LoadImage(string path, IProgressState progressState)
        {
            using (var bitmap = new Bitmap(path))
            {
                return FromBitmap(bitmap);
            }
        }

        public static Exchange.Imaging.Types.Image FromBitmap(Bitmap bitmap)
        {
            var buffer = new ImageBuffer(ImageBufferFormat.BGRA8, bitmap.Width, bitmap.Height);
            // Locking as Format32bppArgb makes GDI+ return any source format as blue, green, red,
            // alpha bytes, which matches BGRA8.
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly,
                                              System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int y = 0; y < bitmap.Height; y++)
            {
                // Rows are copied one at a time, since Stride may exceed Width*4.
                Marshal.Copy(data.Scan0 + y * data.Stride, buffer.PixelData, y * bitmap.Width * 4, bitmap.Width * 4);
            }

            bitmap.UnlockBits(data);
            return new Exchange.Imaging.Types.Image { PrimaryImageBuffer = buffer };
        }
    }
}
