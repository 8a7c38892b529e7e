using Daldarix.Common.DataModel.Project;

namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// Gives the data store of the open project package.
    /// </summary>
    public interface IProjectPackageDataStoreProvider
    {
        ProjectDataStore ProjectDataStore { get; }
    }
}
