using System;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A part of the project inventory; its mesh is the asset its handle names, loaded into the
    /// project data store when it is acquired.
    /// </summary>
    public class InventoryPartDataModel : IInventoryPartDataModel, IAssetHandleDataModel
    {
        public Guid Guid { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public AssetHandle AssetHandle { get; set; }
    }
}
