namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// Operations on meshes.
    /// </summary>
    public static class MeshOperator
    {
        /// <summary>
        /// Replaces the first texture coordinate channel with the mapping of every vertex.
        /// </summary>
        public static void BuildTextureCoordinates(IMesh mesh, TextureCoordinateMapping mapping)
        {
            if (mesh.TextureCoordinates.Count == 0)
            {
                mesh.TextureCoordinates.Add(new TextureCoordinateChannel());
            }
            SetChannel(mesh, mesh.TextureCoordinates[0], mapping);
        }

        internal static void SetChannel(IMesh mesh, TextureCoordinateChannel channel, TextureCoordinateMapping mapping)
        {
            channel.Tex2.Clear();
            foreach (var vertex in mesh.Vertices)
            {
                channel.Tex2.Add(mapping.Map(vertex));
            }
        }
    }
}
