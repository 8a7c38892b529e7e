using System.Collections.Generic;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// The surroundings the models are shown in.
    /// </summary>
    public interface ISceneDataModel : IBaseDataModel
    {
        IEnumerable<IPropInstanceDataModel> Props { get; }
    }
}
