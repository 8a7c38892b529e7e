namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A part (a mesh) of the project inventory.
    /// </summary>
    public interface IInventoryPartDataModel : IBaseDataModel
    {
    }
}
