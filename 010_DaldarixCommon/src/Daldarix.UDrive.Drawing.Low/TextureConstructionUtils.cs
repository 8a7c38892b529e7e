using System;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace;
using SharpDX;

namespace Daldarix.UDrive.Drawing.Low
{
    /// <summary>
    /// Fills mapped textures from renderer pixel buffers.
    /// </summary>
    public static class TextureConstructionUtils
    {
        /// <summary>
        /// Writes the pixels into a mapped 8-bit four-channel texture, row for row in source
        /// order and channels in source order (the texture's operations flip rows and red/blue).
        /// Float and half channels are clamped to bytes; one channel is repeated as grey, a
        /// missing alpha is opaque, and object ids keep their low three bytes.
        /// </summary>
        public static void ConstructTexture(IntPtr data, PixelFormats format, int width, int height, int componentsPerPixel,
                                            int bytesPerComponent, DataBox box, DataStream stream)
        {
            byte[] source = new byte[width * componentsPerPixel * bytesPerComponent];
            byte[] row = new byte[width * 4];
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(data + y * source.Length, source, 0, source.Length);
                for (int x = 0; x < width; x++)
                {
                    int pixel = x * componentsPerPixel * bytesPerComponent;
                    if (format == PixelFormats.ObjectId1_Int32)
                    {
                        row[x * 4] = source[pixel];
                        row[x * 4 + 1] = source[pixel + 1];
                        row[x * 4 + 2] = source[pixel + 2];
                        row[x * 4 + 3] = 255;
                        continue;
                    }

                    for (int c = 0; c < 4; c++)
                    {
                        byte value;
                        if (c == 3 && componentsPerPixel < 4)
                        {
                            value = 255;
                        }
                        else
                        {
                            int component = componentsPerPixel == 1 ? 0 : c;
                            int offset = pixel + component * bytesPerComponent;
                            switch (bytesPerComponent)
                            {
                                case 1:
                                    value = source[offset];
                                    break;
                                case 2:
                                    value = Colors.FloatToByte(BitConverterHalf.ToSingle(source, offset));
                                    break;
                                default:
                                    value = Colors.FloatToByte(BitConverter.ToSingle(source, offset));
                                    break;
                            }
                        }
                        row[x * 4 + c] = value;
                    }
                }
                stream.Position = (long)y * box.RowPitch;
                stream.Write(row, 0, row.Length);
            }
        }
    }
}
