namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// The loaded image of a texture asset.
    /// </summary>
    public interface ITextureWrapper
    {
        Daldarix.Exchange.Imaging.Types.Image AssetImage { get; }

        /// <summary>
        /// Width over height.
        /// </summary>
        float AspectRatio { get; }
    }
}
