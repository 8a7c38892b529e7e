using Daldarix.Common.Base.Types;
using Daldarix.Common.Image;
using Daldarix.Exchange.Imaging.Types;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Declares a document image in a renderer scene.
    /// </summary>
    public class TextureMapper
    {
        /// <summary>
        /// The name the image is declared under.
        /// </summary>
        public string ImageName { get; set; }

        /// <summary>
        /// The renderer image of an exchange image: RGBA rows bottom-up, float pixels for HDR
        /// sources when allowHdr is set (else clamped bytes). flipVertically keeps the rows
        /// top-down, swapRedBlue exchanges red and blue, forceOpaque sets alpha to 1.
        /// </summary>
        public static Daldarix.Common.Interfaces.Raytrace.Data.Image BuildImage(Image image, bool flipVertically, bool swapRedBlue,
                                                                                 bool allowHdr, bool forceOpaque)
        {
            ImageBuffer buffer = image.PrimaryImageBuffer;
            int width = buffer.Width;
            int height = buffer.Height;
            bool hdr = allowHdr && (buffer.Format == ImageBufferFormat.BGRA16F || buffer.Format == ImageBufferFormat.RgbRGBE);
            float[] floats = hdr ? new float[width * height * 4] : null;
            byte[] bytes = hdr ? null : new byte[width * height * 4];
            float[] bgra = new float[4];

            for (int y = 0; y < height; y++)
            {
                int targetRow = flipVertically ? y : height - 1 - y;
                for (int x = 0; x < width; x++)
                {
                    PixelAccess.Read(buffer, y * width + x, bgra);
                    float red = swapRedBlue ? bgra[0] : bgra[2];
                    float blue = swapRedBlue ? bgra[2] : bgra[0];
                    float alpha = forceOpaque ? 1f : bgra[3];
                    int target = (targetRow * width + x) * 4;
                    if (hdr)
                    {
                        floats[target] = red;
                        floats[target + 1] = bgra[1];
                        floats[target + 2] = blue;
                        floats[target + 3] = alpha;
                    }
                    else
                    {
                        bytes[target] = Colors.FloatToByte(red);
                        bytes[target + 1] = Colors.FloatToByte(bgra[1]);
                        bytes[target + 2] = Colors.FloatToByte(blue);
                        bytes[target + 3] = Colors.FloatToByte(alpha);
                    }
                }
            }

            return new Daldarix.Common.Interfaces.Raytrace.Data.Image
            {
                Resolution = new Int2(width, height),
                LDRColorData = bytes,
                HDRColorData = floats
            };
        }
    }
}
