/*
 * Reads a Direct3D 11 texture back to the CPU through a staging copy. It reads the copy row by row
 * into a packed byte array and wraps it in a frozen WPF Bgra32 bitmap, swapping red and blue for
 * RGBA sources.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace Daldarix.UDrive.Drawing
{
    /// <summary>
    /// Reads a GPU texture back into a frozen WPF bitmap.
    /// </summary>
    public class SurfaceToBitmap
    {
        /// <summary>
        /// Copies the surface through a CPU-readable staging texture. Only 8-bit BGRA and RGBA
        /// surfaces are read; for other formats the result is null.
        /// </summary>
        public BitmapSource ConvertGPUSurfaceToBitmapImage(Texture2D surface)
        {
            Texture2DDescription description = surface.Description;
            bool isBgra = description.Format == Format.B8G8R8A8_UNorm;
            if (!isBgra && description.Format != Format.R8G8B8A8_UNorm)
            {
                return null;
            }

            // Turns the copied description into a CPU-readable staging texture of one mip level,
            // one slice and one sample, the kind MapSubresource can read.
            description.BindFlags = BindFlags.None;
            description.CpuAccessFlags = CpuAccessFlags.Read;
            description.Usage = ResourceUsage.Staging;
            description.OptionFlags = ResourceOptionFlags.None;
            description.MipLevels = 1;
            description.ArraySize = 1;
            description.SampleDescription = new SampleDescription(1, 0);

            int width = description.Width;
            int height = description.Height;
            byte[] pixels = new byte[width * height * 4];
            using (Texture2D staging = new Texture2D(surface.Device, description))
            {
                DeviceContext context = surface.Device.ImmediateContext;
                context.CopyResource(surface, staging);
                DataBox box = context.MapSubresource(staging, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None);
                for (int y = 0; y < height; y++)
                {
                    // RowPitch can be larger than width * 4 because of row padding, so each row is
                    // read from its own pitch offset into the packed array. For example, width 100
                    // gives 400 bytes per row even when RowPitch is 512.
                    Utilities.Read(box.DataPointer + y * box.RowPitch, pixels, y * width * 4, width * 4);
                }
                context.UnmapSubresource(staging, 0);
            }

            if (!isBgra)
            {
                // RGBA bytes are swapped in place to B, G, R, A order, so both accepted formats
                // end up matching Bgra32.
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    byte red = pixels[i];
                    pixels[i] = pixels[i + 2];
                    pixels[i + 2] = red;
                }
            }

            BitmapSource result = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pixels, width * 4);
            result.Freeze();
            return result;
        }
    }
}
