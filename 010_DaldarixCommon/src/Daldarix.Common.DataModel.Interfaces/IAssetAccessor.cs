namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// Loads the assets of a project.
    /// </summary>
    public interface IAssetAccessor
    {
    }
}
