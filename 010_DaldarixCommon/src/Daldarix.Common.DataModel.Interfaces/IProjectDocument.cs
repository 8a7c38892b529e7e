using System;

namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// The open project document.
    /// </summary>
    public interface IProjectDocument
    {
        /// <summary>
        /// Raised when a project has been loaded or created.
        /// </summary>
        event EventHandler Initialized;
    }
}
