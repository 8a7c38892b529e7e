using System;

namespace Daldarix.Common.Asset.Asset
{
    /// <summary>
    /// Identifies an asset; the asset store keeps the asset's file under this Guid.
    /// </summary>
    public abstract class AssetHandle
    {
        public Guid Guid { get; set; } = Guid.NewGuid();
    }
}
