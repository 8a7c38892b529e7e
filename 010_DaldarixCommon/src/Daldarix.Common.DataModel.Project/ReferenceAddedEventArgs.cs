using System;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Project
{
    /// <summary>
    /// An item was referenced from the document; a data reference brings in data that needs its
    /// assets.
    /// </summary>
    public class ReferenceAddedEventArgs : EventArgs
    {
        public ReferenceAddedEventArgs(IBaseDataModel referent, bool isDataReference)
        {
            Referent = referent;
            IsDataReference = isDataReference;
        }

        public IBaseDataModel Referent { get; }

        public bool IsDataReference { get; }
    }
}
