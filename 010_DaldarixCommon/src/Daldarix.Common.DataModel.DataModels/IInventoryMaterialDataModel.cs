using Daldarix.Common.Graphics.Material;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A material of the project inventory: the material definition (a Graphics.Material type)
    /// and its texture maps.
    /// </summary>
    public interface IInventoryMaterialDataModel : IBaseDataModel
    {
        UserMaterial Material { get; }

        IInventoryTextureDataModel DiffuseMap { get; }

        IInventoryTextureDataModel SpecularMap { get; }

        IInventoryTextureDataModel TransparencyMap { get; }

        IInventoryTextureDataModel AnisotropicMap { get; }

        IInventoryTextureDataModel BumpMap { get; }

        /// <summary>
        /// The bump map displaces the geometry instead of only its shading.
        /// </summary>
        bool BumpAsDisplacement { get; }
    }
}
