using System.Linq;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Loads the meshes of placed parts into the project data store: each inventory part's mesh
    /// asset, once, or again when a reload is forced.
    /// </summary>
    public class ProjectAssetAcquisitionManager : IProjectAssetAcquisitionManager
    {
        private readonly IProjectPackageDataStoreProvider projectDataStoreProvider;

        public ProjectAssetAcquisitionManager(IProjectPackageDataStoreProvider projectDataStoreProvider)
        {
            this.projectDataStoreProvider = projectDataStoreProvider;
        }

        public void AcquireRelevantAssets(IProjectCurrents currents, bool forceReload, IProgressState progressState)
        {
            var modelSet = ((IWriteableCurrents)currents).CurrentModelSet;
            foreach (var model in modelSet?.Models ?? Enumerable.Empty<IModelInstanceDataModel>())
            {
                AcquireRelevantAssets(model, forceReload, null, progressState);
            }
        }

        /// <summary>
        /// A model brings in the meshes of its parts, a part instance or an inventory part its own;
        /// procedural meshes are generated and need no accessor.
        /// </summary>
        public void AcquireRelevantAssets(IBaseDataModel referent, bool forceReload, IAssetAccessor assetAccessor, IProgressState progressState)
        {
            var inventoryParts = referent is IModelInstanceDataModel model ? model.Parts.Select(part => part.InventoryPart)
                : referent is IPartInstanceDataModel part ? new[] { part.InventoryPart }
                : new[] { referent as IInventoryPartDataModel };
            var store = projectDataStoreProvider.ProjectDataStore.AssetWrapperStore;
            foreach (var inventoryPart in inventoryParts)
            {
                if ((inventoryPart as IAssetHandleDataModel)?.AssetHandle is ProceduralMeshHandle handle && (forceReload || !store.ContainsKey(inventoryPart)))
                {
                    var mesh = new MeshWrapper();
                    mesh.InitializeProceduralMesh(handle.MeshType, handle.ProceduralMeshData);
                    store.UpdateValue(inventoryPart, mesh);
                }
            }
        }
    }
}
