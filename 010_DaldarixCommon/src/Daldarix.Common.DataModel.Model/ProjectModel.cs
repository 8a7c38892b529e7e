namespace Daldarix.Common.DataModel.Model
{
    /// <summary>
    /// A project document.
    /// </summary>
    public class ProjectModel
    {
        public InventoryModel Inventory { get; } = new InventoryModel();
    }
}
