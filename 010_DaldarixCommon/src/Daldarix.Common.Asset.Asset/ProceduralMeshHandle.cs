using Daldarix.Common.Graphics.Geometry;

namespace Daldarix.Common.Asset.Asset
{
    /// <summary>
    /// A mesh asset generated from a shape description instead of loaded.
    /// </summary>
    public class ProceduralMeshHandle : AssetHandle
    {
        public ProceduralMeshHandle(ProceduralMeshType meshType, ProceduralMeshData proceduralMeshData)
        {
            MeshType = meshType;
            ProceduralMeshData = proceduralMeshData;
        }

        public ProceduralMeshType MeshType { get; }

        public ProceduralMeshData ProceduralMeshData { get; }
    }
}
