using System.Collections.Generic;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A placed model: a set of part instances.
    /// </summary>
    public interface IModelInstanceDataModel : IBaseDataModel
    {
        IEnumerable<IPartInstanceDataModel> Parts { get; }
    }
}
