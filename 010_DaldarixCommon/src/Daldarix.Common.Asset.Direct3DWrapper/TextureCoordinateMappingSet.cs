using System.Collections.Generic;
using Daldarix.Common.Graphics.Geometry;

namespace Daldarix.Common.Asset.Direct3DWrapper
{
    /// <summary>
    /// The texture coordinate mappings of a mesh wrapper, applied to its mesh as they are added.
    /// </summary>
    public class TextureCoordinateMappingSet
    {
        private readonly MeshWrapper owner;
        private readonly List<TextureCoordinateMapping> mappings = new List<TextureCoordinateMapping>();

        internal TextureCoordinateMappingSet(MeshWrapper owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Sets every texture coordinate channel of the mesh from the mapping; replaceExisting
        /// drops the mappings added before.
        /// </summary>
        public void AddMappingToAllChannels(TextureCoordinateMapping mapping, bool replaceExisting)
        {
            if (replaceExisting)
            {
                mappings.Clear();
            }
            mappings.Add(mapping);

            IMesh mesh = owner.Mesh;
            foreach (TextureCoordinateChannel channel in mesh.TextureCoordinates)
            {
                MeshOperator.SetChannel(mesh, channel, mapping);
            }
        }
    }
}
