using System;
using System.Linq;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Model;
using Daldarix.Common.DataModel.Project;

namespace Daldarix.Common.Project.Base
{
    /// <summary>
    /// Drops what a project package keeps for items the project no longer has.
    /// </summary>
    public static class ProjectCleaner
    {
        /// <summary>
        /// Removes (and disposes) the loaded assets of textures that are no longer in the
        /// project's inventory.
        /// </summary>
        public static void RemoveUnreferencedItemsFromAssetWrapperDataStore(ProjectDataStore dataStore, ProjectModel project)
        {
            foreach (IBaseDataModel key in dataStore.AssetWrapperStore.Keys.ToList())
            {
                if (key is IInventoryTextureDataModel texture && !project.Inventory.Textures.Contains(texture))
                {
                    (dataStore.AssetWrapperStore.GetValue(key) as IDisposable)?.Dispose();
                    dataStore.AssetWrapperStore.Remove(key);
                }
            }
        }
    }
}
