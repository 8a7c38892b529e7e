using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Project.Nodes
{
    /// <summary>
    /// What a texture is built from: its image and how it is sampled.
    /// </summary>
    public class TextureConstructionInfo
    {
        public ImageHandle ImageHandle { get; set; }

        public TextureSettings TextureSettings { get; set; } = new TextureSettings();

        public TextureOperations TextureOperations { get; set; } = new TextureOperations();
    }
}
