using System.Collections.Generic;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Exchange.Imaging.Types;

namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
    /// <summary>
    /// The images composed for one canvas (render layer), one per target layer.
    /// </summary>
    public interface IComposedPixelData
    {
        RenderLayers RenderLayer { get; }

        List<Image> Layers { get; }
    }
}
