using Daldarix.Common.Asset.Asset;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    /// <summary>
    /// An item backed by an asset (an image, a mesh, a light profile).
    /// </summary>
    public interface IAssetHandleDataModel : IBaseDataModel
    {
        AssetHandle AssetHandle { get; }
    }
}
