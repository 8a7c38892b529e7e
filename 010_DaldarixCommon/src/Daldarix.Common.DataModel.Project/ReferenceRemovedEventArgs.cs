using System;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Project
{
    /// <summary>
    /// A reference to an item was removed from the document.
    /// </summary>
    public class ReferenceRemovedEventArgs : EventArgs
    {
        public ReferenceRemovedEventArgs(IBaseDataModel referent)
        {
            Referent = referent;
        }

        public IBaseDataModel Referent { get; }
    }
}
