using System.Runtime.Serialization;

namespace Daldarix.Exchange.Scene
{
    /// <summary>
    /// The geometry of one scene node: a triangle mesh whose corners index the vertex arrays.
    /// </summary>
    [DataContract]
    public class SceneNodeData
    {
        /// <summary>
        /// Vertex positions, three values (x, y, z) per vertex.
        /// </summary>
        [DataMember]
        public float[] Positions { get; set; }

        /// <summary>
        /// Vertex normals, three values per vertex; empty when the file gives none.
        /// </summary>
        [DataMember]
        public float[] Normals { get; set; }

        /// <summary>
        /// Texture coordinates, two values (u, v) per vertex; empty when the file gives none.
        /// </summary>
        [DataMember]
        public float[] TextureCoordinates { get; set; }

        /// <summary>
        /// Three vertex indices per triangle.
        /// </summary>
        [DataMember]
        public int[] TriangleIndices { get; set; }
    }
}
