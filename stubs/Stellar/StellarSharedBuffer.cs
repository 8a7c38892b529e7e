// Stand-in for the Stellar engine binding: image buffers shared between the engine and its host, and
// the binding of buffers to the sources and sinks of a render graph.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Types;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device1 = SharpDX.Direct3D11.Device1;

namespace Daldarix.Raytrace.Stellar
{
    /// <summary>
    /// The storage of one channel.
    /// </summary>
    public enum StellarBufferFormat
    {
        UNorm8,
        Float16,
        Float32
    }

    public class StellarSharedBuffer : IDisposable
    {
        /// <summary>
        /// The engine's Direct3D 11 device, on which it opens the host's shared textures.
        /// </summary>
        private static readonly Lazy<Device1> InteropDevice = new Lazy<Device1>(() =>
        {
            using (var device = new SharpDX.Direct3D11.Device(DriverType.Hardware))
            {
                return device.QueryInterface<Device1>();
            }
        });

        private byte[] _pixels;
        private int _version;

        public StellarSharedBuffer(int width, int height, int channels, StellarBufferFormat format, bool gpu)
        {
            Width = width;
            Height = height;
            Channels = channels;
            Format = format;
            _pixels = new byte[width * height * channels * BytesPerChannel(format)];
        }

        /// <summary>
        /// A buffer holding the pixels of a texture (RGBA, 32 bit float).
        /// </summary>
        public StellarSharedBuffer(StellarTexture texture, bool gpu)
            : this(texture.Width(), texture.Height(), 4, StellarBufferFormat.Float32, gpu)
        {
            Write(texture.ToLinear(), texture.Width(), texture.Height());
        }

        public int Width { get; }
        public int Height { get; }
        public int Channels { get; }
        public StellarBufferFormat Format { get; }
        public bool Disposed { get; private set; }

        /// <summary>
        /// The shared texture handle of the GPU interop buffer, or null.
        /// </summary>
        public IntPtr? InteropHandle { get; private set; }

        public static int BytesPerChannel(StellarBufferFormat format)
        {
            switch (format)
            {
                case StellarBufferFormat.Float32:
                    return 4;
                case StellarBufferFormat.Float16:
                    return 2;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Counts the images written into this buffer; 0 until the first one.
        /// </summary>
        public int Version() => _version;

        /// <summary>
        /// Copies the pixels (width x height x channels values, row by row) to host memory.
        /// </summary>
        public unsafe void Read(sbyte* destination)
        {
            lock (this)
            {
                Marshal.Copy(_pixels, 0, (IntPtr)destination, _pixels.Length);
            }
        }

        public unsafe void CreateGPUInteropBuffer(void* sharedHandle)
        {
            InteropHandle = (IntPtr)sharedHandle;
        }

        public void DestroyGPUInteropBuffer()
        {
            InteropHandle = null;
        }

        public bool IsGPUBufferValid() => InteropHandle.HasValue;

        /// <summary>
        /// Copies the pixels into the interop buffer under the keyed mutex (acquire, then release with
        /// the second key).
        /// </summary>
        public void ReadGPUInteropBuffer(ulong acquireKey, ulong releaseKey)
        {
            if (!IsGPUBufferValid())
            {
                throw new InvalidOperationException("no GPU interop buffer");
            }

            using (var texture = InteropDevice.Value.OpenSharedResource1<Texture2D>(InteropHandle.Value))
            using (var mutex = texture.QueryInterface<KeyedMutex>())
            {
                mutex.Acquire((long)acquireKey, int.MaxValue);
                lock (this)
                {
                    InteropDevice.Value.ImmediateContext.UpdateSubresource(_pixels, texture, 0, _pixels.Length / Math.Max(1, Height));
                }
                mutex.Release((long)releaseKey);
            }
        }

        /// <summary>
        /// Stores an image given as linear RGBA floats (nearest sample when the sizes differ) in this
        /// buffer's channels and format, and counts a new version.
        /// </summary>
        internal void Write(float[] rgba, int width, int height)
        {
            var size = BytesPerChannel(Format);
            var pixels = new byte[_pixels.Length];
            for (var y = 0; y < Height; y++)
            {
                var sy = height == Height ? y : y * height / Math.Max(1, Height);
                for (var x = 0; x < Width; x++)
                {
                    var sx = width == Width ? x : x * width / Math.Max(1, Width);
                    for (var c = 0; c < Channels; c++)
                    {
                        var value = c < 4 && width > 0 && height > 0 ? rgba[(sy * width + sx) * 4 + c] : 0f;
                        var offset = ((y * Width + x) * Channels + c) * size;
                        switch (Format)
                        {
                            case StellarBufferFormat.Float32:
                                BitConverter.GetBytes(value).CopyTo(pixels, offset);
                                break;
                            case StellarBufferFormat.Float16:
                                BitConverterHalf.GetBytes(value).CopyTo(pixels, offset);
                                break;
                            default:
                                pixels[offset] = (byte)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255f);
                                break;
                        }
                    }
                }
            }

            lock (this)
            {
                _pixels = pixels;
                _version++;
            }
        }

        /// <summary>
        /// The part of the pixels under the region (fractions of the frame) as linear RGBA floats at
        /// the given size (nearest sample); missing channels read as 0, a missing alpha as 1.
        /// </summary>
        internal float[] ReadLinear(int width, int height, (float X, float Y, float Width, float Height) region)
        {
            var size = BytesPerChannel(Format);
            var result = new float[width * height * 4];
            for (var y = 0; y < height; y++)
            {
                var sy = Math.Min(Height - 1, (int)((region.Y + (double)y * region.Height / Math.Max(1, height)) * Height));
                for (var x = 0; x < width; x++)
                {
                    var sx = Math.Min(Width - 1, (int)((region.X + (double)x * region.Width / Math.Max(1, width)) * Width));
                    for (var c = 0; c < 4; c++)
                    {
                        float value;
                        if (c >= Channels)
                        {
                            value = c == 3 ? 1f : 0f;
                        }
                        else
                        {
                            var offset = ((sy * Width + sx) * Channels + c) * size;
                            switch (Format)
                            {
                                case StellarBufferFormat.Float32:
                                    value = BitConverter.ToSingle(_pixels, offset);
                                    break;
                                case StellarBufferFormat.Float16:
                                    value = BitConverterHalf.ToSingle(_pixels, offset);
                                    break;
                                default:
                                    value = _pixels[offset] / 255f;
                                    break;
                            }
                        }

                        result[(y * width + x) * 4 + c] = value;
                    }
                }
            }

            return result;
        }

        public void Dispose()
        {
            Disposed = true;
        }
    }

    /// <summary>
    /// Which buffers the sources of a render graph read and its sinks write, at one frame size.
    /// </summary>
    public class StellarBufferBindings : IDisposable
    {
        private readonly Dictionary<StellarBufferSource, StellarSharedBuffer> _inputs = new Dictionary<StellarBufferSource, StellarSharedBuffer>();
        private readonly Dictionary<StellarBufferSink, StellarSharedBuffer> _outputs = new Dictionary<StellarBufferSink, StellarSharedBuffer>();

        public StellarBufferBindings(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
        public bool Disposed { get; private set; }

        public IReadOnlyDictionary<StellarBufferSink, StellarSharedBuffer> Outputs => _outputs;

        public void Input(StellarBufferSource source, StellarSharedBuffer buffer)
        {
            _inputs[source] = buffer;
        }

        public void Output(StellarBufferSink sink, StellarSharedBuffer buffer)
        {
            _outputs[sink] = buffer;
        }

        internal StellarSharedBuffer InputBuffer(StellarBufferSource source)
        {
            return _inputs.TryGetValue(source, out var buffer) ? buffer : null;
        }

        public void Dispose()
        {
            Disposed = true;
        }
    }
}
