// Stand-in for the ProRender native libraries: pixel storage shared by renderer framebuffers and
// post-processing images, plus the row-major 4x4 matrix helpers the camera needs.
using System;

namespace ProRender.StandIn
{
    /// <summary>
    /// Width x height pixels of four components, kept either as floats or as unsigned bytes (0..255 for 0..1).
    /// </summary>
    internal sealed class PixelStore
    {
        public int Width { get; }
        public int Height { get; }
        public bool IsFloat { get; }
        public float[] Floats { get; }
        public byte[] Bytes { get; }

        public PixelStore(int width, int height, bool isFloat)
        {
            Width = Math.Max(width, 0);
            Height = Math.Max(height, 0);
            IsFloat = isFloat;
            if (isFloat)
            {
                Floats = new float[Width * Height * 4];
            }
            else
            {
                Bytes = new byte[Width * Height * 4];
            }
        }

        public int ByteSize => Width * Height * 4 * (IsFloat ? sizeof(float) : 1);

        public float Get(int index) => IsFloat ? Floats[index] : Bytes[index] / 255f;

        public void Set(int index, float value)
        {
            if (IsFloat)
            {
                Floats[index] = value;
            }
            else
            {
                Bytes[index] = (byte)Math.Round(Math.Min(Math.Max(value, 0f), 1f) * 255f);
            }
        }

        public void Clear()
        {
            if (IsFloat)
            {
                Array.Clear(Floats, 0, Floats.Length);
            }
            else
            {
                Array.Clear(Bytes, 0, Bytes.Length);
            }
        }

        /// <summary>
        /// Copies the overlapping top-left region into another store, converting the component format.
        /// </summary>
        public void CopyTo(PixelStore destination)
        {
            var width = Math.Min(Width, destination.Width);
            var height = Math.Min(Height, destination.Height);
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var src = (y * Width + x) * 4;
                    var dst = (y * destination.Width + x) * 4;
                    for (var c = 0; c < 4; c++)
                    {
                        destination.Set(dst + c, Get(src + c));
                    }
                }
            }
        }

        /// <summary>
        /// Writes the raw storage (floats or bytes) into native memory, at most size bytes.
        /// </summary>
        public void CopyTo(IntPtr memory, long size)
        {
            var count = (int)Math.Min(size, ByteSize);
            if (IsFloat)
            {
                System.Runtime.InteropServices.Marshal.Copy(Floats, 0, memory, count / sizeof(float));
            }
            else
            {
                System.Runtime.InteropServices.Marshal.Copy(Bytes, 0, memory, count);
            }
        }

        /// <summary>
        /// Reads the raw storage back from native memory, at most size bytes.
        /// </summary>
        public void CopyFrom(IntPtr memory, long size)
        {
            var count = (int)Math.Min(size, ByteSize);
            if (IsFloat)
            {
                System.Runtime.InteropServices.Marshal.Copy(memory, Floats, 0, count / sizeof(float));
            }
            else
            {
                System.Runtime.InteropServices.Marshal.Copy(memory, Bytes, 0, count);
            }
        }

        public float[] Average()
        {
            var sum = new double[4];
            var count = Width * Height;
            for (var i = 0; i < count; i++)
            {
                for (var c = 0; c < 4; c++)
                {
                    sum[c] += Get(i * 4 + c);
                }
            }
            var mean = new float[4];
            for (var c = 0; c < 4; c++)
            {
                mean[c] = count > 0 ? (float)(sum[c] / count) : 0f;
            }
            return mean;
        }
    }

    /// <summary>
    /// Row-major 4x4 matrices as 16 floats, translation in elements 12..14.
    /// </summary>
    internal static class Matrix
    {
        public static float[] Identity() => new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public static float[] Copy(float[] m, bool transpose)
        {
            var result = new float[16];
            for (var r = 0; r < 4; r++)
            {
                for (var c = 0; c < 4; c++)
                {
                    result[r * 4 + c] = transpose ? m[c * 4 + r] : m[r * 4 + c];
                }
            }
            return result;
        }

        /// <summary>
        /// The camera-to-world matrix of a camera at position looking at target: rows right, up, back, position.
        /// </summary>
        public static float[] FromLookAt(float[] position, float[] target, float[] up)
        {
            var back = Normalize(Sub(position, target));
            var right = Normalize(Cross(up, back));
            var trueUp = Cross(back, right);
            return new[]
            {
                right[0], right[1], right[2], 0,
                trueUp[0], trueUp[1], trueUp[2], 0,
                back[0], back[1], back[2], 0,
                position[0], position[1], position[2], 1,
            };
        }

        public static float[] Translation(float[] m) => new[] { m[12], m[13], m[14] };

        public static float[] Sub(float[] a, float[] b) => new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };

        public static float[] Cross(float[] a, float[] b) => new[]
        {
            a[1] * b[2] - a[2] * b[1],
            a[2] * b[0] - a[0] * b[2],
            a[0] * b[1] - a[1] * b[0],
        };

        public static float[] Normalize(float[] v)
        {
            var length = (float)Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
            return length > 0 ? new[] { v[0] / length, v[1] / length, v[2] / length } : new[] { 0f, 0f, 0f };
        }
    }
}
