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
            foreach (var model in ((IWriteableCurrents)currents).CurrentModelSet.Models)
            {
                AcquireRelevantAssets(model, forceReload, null, progressState);
            }
        }

        /// <summary>
        /// A model brings in the meshes of its parts; procedural meshes are generated and need no
        /// accessor.
        /// </summary>
        public void AcquireRelevantAssets(IBaseDataModel referent, bool forceReload, IAssetAccessor assetAccessor, IProgressState progressState)
        {
            var store = projectDataStoreProvider.ProjectDataStore.AssetWrapperStore;
            foreach (var part in (referent as IModelInstanceDataModel)?.Parts ?? Enumerable.Empty<IPartInstanceDataModel>())
            {
                if ((part.InventoryPart as IAssetHandleDataModel)?.AssetHandle is ProceduralMeshHandle handle && (forceReload || !store.ContainsKey(part.InventoryPart)))
                {
                    var mesh = new MeshWrapper();
                    mesh.InitializeProceduralMesh(handle.MeshType, handle.ProceduralMeshData);
                    store.UpdateValue(part.InventoryPart, mesh);
                }
            }
        }
    }
}
