namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A texture projected onto the models, optionally with a material.
    /// </summary>
    public interface IDecalDataModel : IBaseDataModel
    {
        IInventoryMaterialDataModel Material { get; }

        IBaseDataModel Texture { get; }
    }
}
