using Daldarix.Common.Interfaces.Contexts;

namespace Daldarix.Common.Asset.Asset
{
    /// <summary>
    /// The bootstrap context part of the asset framework.
    /// </summary>
    public interface IAssetBootstrapContext : IBootstrapBaseContext
    {
    }
}
