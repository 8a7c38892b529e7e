namespace Daldarix.Common.Asset.Asset
{
    /// <summary>
    /// Identifies an image asset.
    /// </summary>
    public abstract class ImageHandle : AssetHandle
    {
    }
}
