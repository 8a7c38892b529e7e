using System.Collections.Generic;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Model
{
    /// <summary>
    /// The items a project owns and its scenes refer to.
    /// </summary>
    public class InventoryModel
    {
        public List<IInventoryTextureDataModel> Textures { get; } = new List<IInventoryTextureDataModel>();
    }
}
