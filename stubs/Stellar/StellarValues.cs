// Stand-in for the Stellar engine binding: the value types the adapter hands to the engine (vectors,
// spectra, texturable parameters, emissions, native matrices and mesh buffers).
using System;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Types;
using StellarEngine;

namespace Daldarix.Raytrace.Stellar
{
    public class StellarFloat2 : IDisposable
    {
        public StellarFloat2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }
        public float Y { get; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A vector passed by reference; a null StellarFloat3 means "not given".
    /// </summary>
    public class StellarFloat3 : IDisposable
    {
        public StellarFloat3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; }
        public float Y { get; }
        public float Z { get; }

        public Float3 ToFloat3() => new Float3(X, Y, Z);

        public void Dispose()
        {
        }
    }

    public class StellarFloat4 : IDisposable
    {
        public StellarFloat4(float x, float y, float z, float w)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// An RGB spectrum.
    /// </summary>
    public class StellarSpectrum : IDisposable
    {
        public StellarSpectrum(float r, float g, float b)
        {
            R = r;
            G = g;
            B = b;
        }

        public float R { get; }
        public float G { get; }
        public float B { get; }

        public Color3F ToColor3F() => new Color3F(R, G, B);

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Base of the material inputs that hold a scalar value or a bound texture.
    /// </summary>
    public abstract class StellarTexturableParam : IDisposable
    {
        public StellarTextureRef TextureRef { get; set; }

        public bool HasTexture() => TextureRef != null;

        public StellarTextureRef GetTextureRef() => TextureRef;

        public void Dispose()
        {
        }
    }

    public class StellarSpectrumParam : StellarTexturableParam
    {
        public StellarSpectrumParam(float r, float g, float b)
        {
            Value = new Float3(r, g, b);
        }

        public Float3 Value { get; }

        public Float3 GetScalar() => Value;
    }

    public class StellarFloatParam : StellarTexturableParam
    {
        public StellarFloatParam(float value)
        {
            Value = value;
        }

        public float Value { get; }

        public float GetScalar() => Value;
    }

    /// <summary>
    /// A normal input: the geometric normal, or a normal map when a texture is bound.
    /// </summary>
    public class StellarNormalSampler : StellarTexturableParam
    {
    }

    /// <summary>
    /// A texture as bound to a material slot, with its wrap modes.
    /// </summary>
    public class StellarTextureRef : ISampler, IDisposable
    {
        public StellarTextureRef(StellarTexture texture)
        {
            Texture = texture;
        }

        public StellarTexture Texture { get; }
        public int WrapU { get; private set; } = 2;
        public int WrapV { get; private set; } = 2;

        public void SetWrapUV(int wrapU, int wrapV)
        {
            WrapU = wrapU;
            WrapV = wrapV;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A texture sampled over the sphere of directions (environment maps).
    /// </summary>
    public class StellarSphereSampler : IDisposable
    {
        public StellarSphereSampler(StellarTexture texture)
        {
            Texture = texture;
        }

        public StellarTexture Texture { get; }

        public void Dispose()
        {
        }
    }

    public enum StellarLightUnit
    {
        Luminance,
        Point,
        Power
    }

    public class StellarEmission : IDisposable
    {
        public StellarEmission(float intensity, StellarLightUnit unit)
        {
            Intensity = intensity;
            Unit = unit;
        }

        public float Intensity { get; }
        public StellarLightUnit Unit { get; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A 4x4 matrix in unmanaged memory (16 floats, row by row) for the transform calls.
    /// </summary>
    public sealed class StellarMatrixStruct : IDisposable
    {
        private StellarMatrixStruct(float[] values)
        {
            StructPtr = Marshal.AllocHGlobal(sizeof(float) * 16);
            Marshal.Copy(values, 0, StructPtr, 16);
        }

        public IntPtr StructPtr { get; private set; }

        public static StellarMatrixStruct ToStellarMatrixStruct(Matrix44 matrix)
        {
            return new StellarMatrixStruct(MatrixValues(matrix));
        }

        public void Dispose()
        {
            if (StructPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(StructPtr);
                StructPtr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Reads a matrix written by ToStellarMatrixStruct.
        /// </summary>
        public static unsafe float[] Read(float* matrix)
        {
            var values = new float[16];
            Marshal.Copy((IntPtr)matrix, values, 0, 16);
            return values;
        }

        private static float[] MatrixValues(Matrix44 m)
        {
            return new[]
            {
                m.A.X, m.A.Y, m.A.Z, m.A.W,
                m.B.X, m.B.Y, m.B.Z, m.B.W,
                m.C.X, m.C.Y, m.C.Z, m.C.W,
                m.D.X, m.D.Y, m.D.Z, m.D.W
            };
        }
    }

    /// <summary>
    /// Mesh buffers in unmanaged memory, freed by Dispose.
    /// </summary>
    public struct StellarTriangleMeshStruct : IDisposable
    {
        public IntPtr Positions;
        public IntPtr Normals;
        public IntPtr TexCoords;
        public IntPtr Faces;
        public int NumPositions;
        public int NumNormals;
        public int NumTexCoords;
        public int NumFaces;

        public void Dispose()
        {
            Free(ref Positions);
            Free(ref Normals);
            Free(ref TexCoords);
            Free(ref Faces);
        }

        private static void Free(ref IntPtr pointer)
        {
            if (pointer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pointer);
                pointer = IntPtr.Zero;
            }
        }
    }
}
