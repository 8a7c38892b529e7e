using System;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.Project.Nodes
{
    /// <summary>
    /// A texture as the project file stores it.
    /// </summary>
    public class InventoryTextureNode
    {
        public Guid Guid { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public bool Active { get; set; } = true;

        public TextureUsage TextureUsage { get; set; }

        public TextureConstructionInfo TextureConstructionInfo { get; set; } = new TextureConstructionInfo();
    }
}
