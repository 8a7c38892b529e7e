using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A texture of the project inventory: its image asset and how it is sampled.
    /// </summary>
    public interface IInventoryTextureDataModel : IAssetHandleDataModel
    {
        bool Active { get; }

        TextureUsage TextureUsage { get; }

        TextureOperations TextureOperations { get; }

        TextureSettings TextureSettings { get; }
    }
}
