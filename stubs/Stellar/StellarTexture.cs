// Stand-in for the Stellar engine binding: textures. A texture keeps a copy of its pixels in the format
// it was given and converts them on request.
using System;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.Stellar
{
    public enum StellarTextureFormat
    {
        RGBA8_sRGB,
        RGBA16F,
        RGBA32F
    }

    public class StellarTexture : IDisposable
    {
        private byte[] _pixels;
        private int _width;
        private int _height;

        /// <summary>
        /// A texture from RGBA 32 bit float pixels.
        /// </summary>
        public unsafe StellarTexture(int width, int height, float* rgba32F)
        {
            Modify(width, height, rgba32F);
        }

        /// <summary>
        /// A texture from 8 bit sRGB pixels, or from RGBA half float pixels when hdr is set.
        /// </summary>
        public unsafe StellarTexture(int width, int height, sbyte* pixels, bool hdr)
        {
            Modify(width, height, pixels, hdr);
        }

        private StellarTexture(int width, int height, StellarTextureFormat format, byte[] pixels)
        {
            _width = width;
            _height = height;
            TextureFormat = format;
            _pixels = pixels;
        }

        public StellarTextureFormat TextureFormat { get; private set; }

        /// <summary>
        /// Set once the texture has been prepared for sampling over the sphere of directions.
        /// </summary>
        public bool IsSpherical { get; private set; }

        public unsafe void Modify(int width, int height, float* rgba32F)
        {
            Set(width, height, StellarTextureFormat.RGBA32F, (byte*)rgba32F);
        }

        public unsafe void Modify(int width, int height, sbyte* pixels, bool hdr)
        {
            Set(width, height, hdr ? StellarTextureFormat.RGBA16F : StellarTextureFormat.RGBA8_sRGB, (byte*)pixels);
        }

        private unsafe void Set(int width, int height, StellarTextureFormat format, byte* pixels)
        {
            _width = width;
            _height = height;
            TextureFormat = format;
            _pixels = new byte[width * height * BytesPerPixel(format)];
            if (_pixels.Length > 0)
            {
                Marshal.Copy((IntPtr)pixels, _pixels, 0, _pixels.Length);
            }
        }

        public StellarTextureFormat Format() => TextureFormat;

        public int Width() => _width;

        public int Height() => _height;

        public int PixelSize() => BytesPerPixel(TextureFormat);

        public byte[] Read() => (byte[])_pixels.Clone();

        public void ConvertToSphere()
        {
            IsSpherical = true;
        }

        /// <summary>
        /// Converts the pixels in place to RGBA 32 bit float.
        /// </summary>
        public void ConvertToFloat()
        {
            var linear = ToLinear();
            var bytes = new byte[linear.Length * 4];
            Buffer.BlockCopy(linear, 0, bytes, 0, bytes.Length);
            _pixels = bytes;
            TextureFormat = StellarTextureFormat.RGBA32F;
        }

        /// <summary>
        /// A copy of this texture as 8 bit sRGB.
        /// </summary>
        public StellarTexture ConvertTosRGBA8()
        {
            var linear = ToLinear();
            var bytes = new byte[linear.Length];
            for (var i = 0; i < linear.Length; i++)
            {
                var value = i % 4 == 3 ? linear[i] : LinearToSrgb(linear[i]);
                bytes[i] = (byte)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255f);
            }

            return new StellarTexture(_width, _height, StellarTextureFormat.RGBA8_sRGB, bytes);
        }

        /// <summary>
        /// A tangent-space normal map (8 bit) computed from this texture read as a height map:
        /// the normal of the luminance surface, encoded as 0.5 + 0.5 n.
        /// </summary>
        public StellarTexture GenerateNormal()
        {
            var linear = ToLinear();
            float Height(int x, int y)
            {
                x = Math.Max(0, Math.Min(_width - 1, x));
                y = Math.Max(0, Math.Min(_height - 1, y));
                var i = (y * _width + x) * 4;
                return 0.2126f * linear[i] + 0.7152f * linear[i + 1] + 0.0722f * linear[i + 2];
            }

            var bytes = new byte[_width * _height * 4];
            for (var y = 0; y < _height; y++)
            {
                for (var x = 0; x < _width; x++)
                {
                    var n = Float3.Normalize(new Float3(Height(x - 1, y) - Height(x + 1, y), Height(x, y - 1) - Height(x, y + 1), 1f));
                    var i = (y * _width + x) * 4;
                    bytes[i] = (byte)Math.Round((n.X * 0.5f + 0.5f) * 255f);
                    bytes[i + 1] = (byte)Math.Round((n.Y * 0.5f + 0.5f) * 255f);
                    bytes[i + 2] = (byte)Math.Round((n.Z * 0.5f + 0.5f) * 255f);
                    bytes[i + 3] = 255;
                }
            }

            return new StellarTexture(_width, _height, StellarTextureFormat.RGBA8_sRGB, bytes);
        }

        /// <summary>
        /// The mean linear colour of all pixels; black for an empty texture.
        /// </summary>
        public Color4F AverageColor()
        {
            var linear = ToLinear();
            var count = linear.Length / 4;
            if (count == 0)
            {
                return new Color4F(0f, 0f, 0f, 0f);
            }

            double r = 0, g = 0, b = 0, a = 0;
            for (var i = 0; i < linear.Length; i += 4)
            {
                r += linear[i];
                g += linear[i + 1];
                b += linear[i + 2];
                a += linear[i + 3];
            }

            return new Color4F((float)(r / count), (float)(g / count), (float)(b / count), (float)(a / count));
        }

        /// <summary>
        /// The pixels as linear RGBA floats.
        /// </summary>
        public float[] ToLinear()
        {
            var count = _width * _height * 4;
            var result = new float[count];
            switch (TextureFormat)
            {
                case StellarTextureFormat.RGBA32F:
                    Buffer.BlockCopy(_pixels, 0, result, 0, count * 4);
                    break;
                case StellarTextureFormat.RGBA16F:
                    for (var i = 0; i < count; i++)
                    {
                        result[i] = BitConverterHalf.ToSingle(_pixels, i * 2);
                    }

                    break;
                default:
                    for (var i = 0; i < count; i++)
                    {
                        var value = _pixels[i] / 255f;
                        result[i] = i % 4 == 3 ? value : SrgbToLinear(value);
                    }

                    break;
            }

            return result;
        }

        public static int BytesPerPixel(StellarTextureFormat format)
        {
            switch (format)
            {
                case StellarTextureFormat.RGBA32F:
                    return 16;
                case StellarTextureFormat.RGBA16F:
                    return 8;
                default:
                    return 4;
            }
        }

        internal static float SrgbToLinear(float value)
        {
            return value <= 0.04045f ? value / 12.92f : (float)Math.Pow((value + 0.055f) / 1.055f, 2.4);
        }

        internal static float LinearToSrgb(float value)
        {
            return value <= 0.0031308f ? value * 12.92f : (float)(1.055 * Math.Pow(value, 1 / 2.4) - 0.055);
        }

        public void Dispose()
        {
        }
    }
}
