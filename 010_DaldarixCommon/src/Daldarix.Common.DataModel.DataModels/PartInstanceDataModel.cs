using System;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// An inventory part placed in a model, with the material it is drawn with.
    /// </summary>
    public class PartInstanceDataModel : IPartInstanceDataModel
    {
        public Guid Guid { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public IInventoryPartDataModel InventoryPart { get; set; }

        public IInventoryMaterialDataModel Material { get; set; }
    }
}
