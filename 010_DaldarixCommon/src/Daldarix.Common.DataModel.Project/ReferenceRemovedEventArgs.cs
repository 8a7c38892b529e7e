using System;

namespace Daldarix.Common.DataModel.Project
{
    /// <summary>
    /// A reference to an item was removed from the document.
    /// </summary>
    public class ReferenceRemovedEventArgs : EventArgs
    {
    }
}
