using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// Geometry queries on placed models.
    /// </summary>
    public interface IModelHelpers
    {
        AxisAlignedBoundingBox GetModelInstanceWorldSpaceBoundingBox(IModelInstanceDataModel modelInstance);
    }
}
