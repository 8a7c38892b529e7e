using System.Collections.Generic;

namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
    /// <summary>
    /// The composed images of every canvas, by canvas index.
    /// </summary>
    public interface IComposedPixelDataList : IList<IComposedPixelData>
    {
    }
}
