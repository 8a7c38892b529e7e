using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Loads the assets that drawing needs into the project data store.
    /// </summary>
    public interface IProjectAssetAcquisitionManager
    {
        /// <summary>
        /// Loads the assets of everything the currents show.
        /// </summary>
        void AcquireRelevantAssets(IProjectCurrents currents, bool forceReload, IProgressState progressState);

        /// <summary>
        /// Loads the assets of one item, through the given accessor or, when null, the project's.
        /// </summary>
        void AcquireRelevantAssets(IBaseDataModel referent, bool forceReload, IAssetAccessor assetAccessor, IProgressState progressState);
    }
}
