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
            ProceduralMeshData = proceduralMeshData;
        }

        public ProceduralMeshData ProceduralMeshData { get; }
    }
}
