/*
 * Maps a shared buffer's channel storage and channel count to the DXGI texture format that holds
 * its pixels.
 */
using SharpDX.DXGI;

namespace Daldarix.Raytrace.Stellar.Adapter.Extensions
{
    public static class StellarSharedBufferExtensions
    {
        /// <summary>
        /// The texture format that holds the buffer's pixels.
        /// </summary>
        public static Format ToDXGIFormat(this StellarSharedBuffer buffer)
        {
            switch (buffer.Format)
            {
                case StellarBufferFormat.UNorm8:
                    // Eight-bit and 16-bit buffers have only one-channel and four-channel forms,
                    // so a 3-channel UNorm8 buffer gets R8G8B8A8_UNorm.
                    return buffer.Channels == 1 ? Format.R8_UNorm : Format.R8G8B8A8_UNorm;
                case StellarBufferFormat.Float16:
                    return buffer.Channels == 1 ? Format.R16_Float : Format.R16G16B16A16_Float;
                default:
                    // Float32 and any other storage use 32-bit floats, with a three-channel form
                    // for normals and motion vectors.
                    switch (buffer.Channels)
                    {
                        case 1:
                            return Format.R32_Float;
                        case 3:
                            return Format.R32G32B32_Float;
                        default:
                            return Format.R32G32B32A32_Float;
                    }
            }
        }
    }
}
