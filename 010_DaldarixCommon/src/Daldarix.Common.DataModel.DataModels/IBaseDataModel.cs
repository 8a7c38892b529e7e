using System;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// An item of the project document.
    /// </summary>
    public interface IBaseDataModel
    {
        Guid Guid { get; }

        string Name { get; }
    }
}
