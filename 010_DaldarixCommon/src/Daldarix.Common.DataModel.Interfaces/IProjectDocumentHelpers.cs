using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Project.Nodes;

namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// Adds textures to the project document.
    /// </summary>
    public interface IProjectDocumentHelpers
    {
        /// <summary>
        /// The texture of a video frame node; null while the frame has no image yet.
        /// </summary>
        IInventoryTextureDataModel BuildVideoFrameTexture(InventoryTextureNode frameNode);

        IInventoryTextureDataModel BuildTexturefromPixelDataModel(Daldarix.Exchange.Imaging.Types.Image image, string name, bool addToInventory);
    }
}
