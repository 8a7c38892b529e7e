namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// Loads the assets of the animation's copy of the project.
    /// </summary>
    public interface IAnimationAssetAccessor : IAssetAccessor
    {
    }
}
