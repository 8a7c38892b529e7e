/*
 * Wraps a mesh generated from a procedural shape description, together with a texture coordinate
 * mapping set that reaches the mesh through this wrapper.
 */
using System;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics.Geometry;

namespace Daldarix.Common.Asset.Direct3DWrapper
{
    /// <summary>
    /// A mesh asset ready for drawing: its mesh and texture coordinate mappings.
    /// </summary>
    public class MeshWrapper : IMeshWrapper, IDisposable
    {
        public MeshWrapper()
        {
            // The set reads Mesh on each add, so InitializeProceduralMesh must run before any
            // mapping is added.
            TextureCoordinateMappingSet = new TextureCoordinateMappingSet(this);
        }

        public IMesh Mesh { get; private set; }

        public TextureCoordinateMappingSet TextureCoordinateMappingSet { get; }

        public void InitializeProceduralMesh(ProceduralMeshType meshType, ProceduralMeshData data)
        {
            Mesh = ProceduralMeshCreator.GenerateProcedural(meshType, data);
        }

        public void Dispose()
        {
            // Afterwards Mesh is null.
            Mesh = null;
        }
    }
}
