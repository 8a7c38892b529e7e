// Stand-in for the Stellar engine binding: meshes, shapes, decals and cut planes. Each keeps what is set
// on it; meshes copy the buffers they are given.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.Stellar
{
    public class StellarMesh : IDisposable
    {
        public unsafe StellarMesh(int* faces, int numFaces, float* positions, int numPositions, float* normals, int numNormals)
            : this(faces, numFaces, positions, numPositions, normals, numNormals, null, 0)
        {
        }

        public unsafe StellarMesh(int* faces, int numFaces, float* positions, int numPositions, float* normals, int numNormals,
            float* texCoords, int numTexCoords)
        {
            ModifyMesh(faces, numFaces, positions, numPositions, normals, numNormals, texCoords, numTexCoords);
        }

        /// <summary>
        /// Three indices per triangle.
        /// </summary>
        public int[] Faces { get; private set; }

        /// <summary>
        /// Three floats per vertex.
        /// </summary>
        public float[] Positions { get; private set; }

        public float[] Normals { get; private set; }

        /// <summary>
        /// Two floats per vertex.
        /// </summary>
        public float[] TexCoords { get; private set; }

        public bool Disposed { get; private set; }

        public unsafe void ModifyMesh(int* faces, int numFaces, float* positions, int numPositions, float* normals, int numNormals)
        {
            ModifyMesh(faces, numFaces, positions, numPositions, normals, numNormals, null, 0);
        }

        public unsafe void ModifyMesh(int* faces, int numFaces, float* positions, int numPositions, float* normals, int numNormals,
            float* texCoords, int numTexCoords)
        {
            Faces = Copy(faces, numFaces);
            Positions = Copy(positions, numPositions);
            Normals = Copy(normals, numNormals);
            TexCoords = Copy(texCoords, numTexCoords);
        }

        private static unsafe int[] Copy(int* source, int count)
        {
            var result = new int[count];
            if (count > 0)
            {
                Marshal.Copy((IntPtr)source, result, 0, count);
            }

            return result;
        }

        private static unsafe float[] Copy(float* source, int count)
        {
            var result = new float[count];
            if (count > 0)
            {
                Marshal.Copy((IntPtr)source, result, 0, count);
            }

            return result;
        }

        public void Dispose()
        {
            Disposed = true;
        }
    }

    /// <summary>
    /// An instance of a mesh in the scene.
    /// </summary>
    public class StellarShape : StellarSceneObject
    {
        private readonly List<StellarDecal> _decals = new List<StellarDecal>();
        private float _maxEdgeLength;

        internal StellarShape(StellarScene scene, StellarMesh mesh) : base(scene)
        {
        }

        public StellarMaterial Material { get; private set; }
        public StellarMaterial FillingMaterial { get; private set; }
        public bool Visible { get; private set; } = true;
        public bool Faded { get; private set; }
        public bool IsMatte { get; private set; }
        public bool HasCutPlaneCaps { get; private set; }
        public float RoundedEdgesRadius { get; private set; }
        public IReadOnlyList<StellarDecal> Decals => _decals;
        public int ProceduralUVType { get; private set; } = -1;
        public float[] ProceduralUVMatrix { get; private set; }

        public void SetMaterial(StellarMaterial material)
        {
            Material = material;
        }

        public void SetFillingMaterial(StellarMaterial material)
        {
            FillingMaterial = material;
        }

        public void SetMaxEdgeLength(float length)
        {
            _maxEdgeLength = length;
        }

        public float GetMaxEdgeLength() => _maxEdgeLength;

        public void SetVisibilty(bool visible)
        {
            Visible = visible;
        }

        public void SetFaded(bool faded)
        {
            Faded = faded;
        }

        public void Matte(bool matte)
        {
            IsMatte = matte;
        }

        public void CutPlaneCaps(bool enabled)
        {
            HasCutPlaneCaps = enabled;
        }

        public void SetRoundedEdges(float radius)
        {
            RoundedEdgesRadius = radius;
        }

        public void AddDecal(StellarDecal decal)
        {
            _decals.Add(decal);
        }

        public void RemoveDecal(StellarDecal decal)
        {
            _decals.Remove(decal);
        }

        public unsafe void SetProceduralUVs(int type, float* matrix)
        {
            ProceduralUVType = type;
            ProceduralUVMatrix = StellarMatrixStruct.Read(matrix);
        }
    }

    public class StellarDecal : StellarSceneObject
    {
        internal StellarDecal(StellarScene scene, StellarMaterial material) : base(scene)
        {
            Material = material;
        }

        public StellarMaterial Material { get; private set; }
        public Float3 ClipMin { get; private set; }
        public Float3 ClipMax { get; private set; }
        public int ProjectionType { get; private set; }

        public void SetMaterial(StellarMaterial material)
        {
            Material = material;
        }

        public void Clip(Float3 min, Float3 max)
        {
            ClipMin = min;
            ClipMax = max;
        }

        public void SetProjectionType(int type)
        {
            ProjectionType = type;
        }
    }
}
