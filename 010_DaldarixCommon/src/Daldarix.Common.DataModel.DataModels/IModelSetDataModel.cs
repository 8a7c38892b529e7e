using System.Collections.Generic;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// The models shown together in a view.
    /// </summary>
    public interface IModelSetDataModel : IBaseDataModel
    {
        IEnumerable<IModelInstanceDataModel> Models { get; }
    }
}
