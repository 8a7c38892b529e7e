using Daldarix.Common.DataModel.Model;
using Daldarix.Common.DataModel.Project;

namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// The project and its data store as the undo history sees them.
    /// </summary>
    public interface IUndoRedoDataProvider
    {
        ProjectModel Project { get; }

        ProjectDataStore ProjectDataStore { get; }
    }
}
