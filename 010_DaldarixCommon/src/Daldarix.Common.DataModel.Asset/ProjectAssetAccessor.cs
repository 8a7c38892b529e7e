using Daldarix.Common.DataModel.Interfaces;

namespace Daldarix.Common.DataModel.Asset
{
    /// <summary>
    /// Loads a project's assets from its asset store folder, where each asset file is named after
    /// its asset Guid.
    /// </summary>
    public class ProjectAssetAccessor : IAnimationAssetAccessor
    {
        private readonly string assetStorePath;

        public ProjectAssetAccessor(string assetStorePath)
        {
            this.assetStorePath = assetStorePath;
        }

        public string GetAssetStorePath()
        {
            return assetStorePath;
        }
    }
}
