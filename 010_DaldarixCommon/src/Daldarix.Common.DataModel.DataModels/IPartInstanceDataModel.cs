namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A placed inventory part with the material it is drawn with.
    /// </summary>
    public interface IPartInstanceDataModel : IBaseDataModel
    {
        IInventoryPartDataModel InventoryPart { get; }

        IInventoryMaterialDataModel Material { get; }
    }
}
