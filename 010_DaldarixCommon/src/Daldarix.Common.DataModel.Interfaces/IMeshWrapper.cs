using Daldarix.Common.Graphics.Geometry;

namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// The loaded mesh of a part asset.
    /// </summary>
    public interface IMeshWrapper
    {
        IMesh Mesh { get; }
    }
}
