using System;
using Daldarix.Common.DataModel.Project;

namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// Changes to the project document: references added or removed and properties changed.
    /// </summary>
    public interface IChanges
    {
        event EventHandler<ReferenceAddedEventArgs> ReferenceAdded;

        event EventHandler<ReferenceRemovedEventArgs> ReferenceRemoved;

        event EventHandler<DataModelPropertyChangedEventArgs> PropertyChanged;
    }
}
