using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    /// <summary>
    /// Declares a document material (with its textures) in a renderer scene and keeps it up to
    /// date.
    /// </summary>
    public interface IMaterialMapUpdater
    {
        /// <summary>
        /// The name the material is declared under.
        /// </summary>
        string MaterialName { get; }

        /// <summary>
        /// Declares the material in the transaction (or, with useDefaultMaterial, the default
        /// material); a null name lets the updater choose one.
        /// </summary>
        void Initialize(IInventoryMaterialDataModel material, IAssetAccessor assetAccessor, bool allowMapperCreation,
                        ITransactionApi transaction, bool useDefaultMaterial, bool isDecalMaterial, string materialName);

        /// <summary>
        /// Sends the material's current values.
        /// </summary>
        void Update();

        /// <summary>
        /// Deletes what Initialize declared.
        /// </summary>
        void Destroy(ITransactionApi transaction);
    }
}
