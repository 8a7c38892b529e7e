/*
 * Maps each PixelFormats value to its channel count and its bytes per channel. The two multiplied
 * give a pixel's size; for example, Rgba_16F gives 4 × 2 = 8 bytes and Depth_Fm gives 1 × 4 = 4.
 */
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Common.Interfaces.Framework
{
    /// <summary>
    /// The layout of a pixel format: channels per pixel and bytes per channel.
    /// </summary>
    public static class PixelFormatsExtensions
    {
        public static int GetChannelCount(this PixelFormats format)
        {
            switch (format)
            {
                case PixelFormats.Depth_Fm:
                case PixelFormats.Scalar_Fm:
                case PixelFormats.ObjectId1_Int32:
                    return 1;
                case PixelFormats.Vector3_Fm:
                case PixelFormats.Unit3_Fm:
                    return 3;
                // Every other value, including Rgba_16F, counts as four channels.
                default:
                    return 4;
            }
        }

        public static int GetByteCountPerChannel(this PixelFormats format)
        {
            switch (format)
            {
                case PixelFormats.Rgba_Fm:
                case PixelFormats.Rgba_Int8_Linear:
                    return 1;
                case PixelFormats.Rgba_16F:
                    return 2;
                // Every other value, such as ObjectId1_Int32, counts as four bytes per channel.
                default:
                    return 4;
            }
        }
    }
}
