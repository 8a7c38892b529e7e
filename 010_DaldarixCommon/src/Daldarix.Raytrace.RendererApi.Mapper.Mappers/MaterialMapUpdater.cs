/*
 * Declares one renderer material under one name, resends it on Update and deletes it by that name
 * on Destroy. Initialize must run first: it fixes the name, keeps the transaction Update later
 * writes to, and decides whether the material carries the document material's user material or
 * none. BuildMaterial serves both declare and modify, so both send the same shape.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Declares a document material in a renderer scene under one name: its user material, or the
    /// renderer's default material (a material with no user material).
    /// </summary>
    public class MaterialMapUpdater : IMaterialMapUpdater
    {
        private readonly IUniqueNamer uniqueNamer;
        private IInventoryMaterialDataModel material;
        private ITransactionApi transaction;
        private bool useDefaultMaterial;

        public MaterialMapUpdater(IUniqueNamer uniqueNamer)
        {
            this.uniqueNamer = uniqueNamer;
        }

        public string MaterialName { get; private set; }

        public void Initialize(IInventoryMaterialDataModel material, IAssetAccessor assetAccessor, bool allowMapperCreation,
                               ITransactionApi transaction, bool useDefaultMaterial, bool isDecalMaterial, string materialName)
        {
            this.material = material;
            this.transaction = transaction;
            this.useDefaultMaterial = useDefaultMaterial;
            // Only a null name falls back to the namer; any given name is used unchanged.
            MaterialName = materialName ?? uniqueNamer.MakeUnique("material");
            transaction.DeclareMaterial(MaterialName, BuildMaterial());
        }

        public void Update()
        {
            // Reuses the transaction kept by Initialize, whereas Destroy takes its own.
            transaction.ModifyMaterial(MaterialName, BuildMaterial());
        }

        public void Destroy(ITransactionApi transaction)
        {
            transaction.Delete(MaterialName);
        }

        private Material BuildMaterial()
        {
            // With useDefaultMaterial the document material is never read, so it may then be null.
            return new Material { UserMaterial = useDefaultMaterial ? null : material.Material };
        }
    }
}
