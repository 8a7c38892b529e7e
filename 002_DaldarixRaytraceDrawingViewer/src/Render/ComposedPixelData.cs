/*
 * Pairs one render layer value, fixed at construction, with a list of images that starts empty and
 * that callers fill and read directly through Layers.
 */
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.Exchange.Imaging.Types;

namespace Daldarix.Raytrace.Drawing.Viewer.Render
{
    public class ComposedPixelData : IComposedPixelData
    {
        public ComposedPixelData(RenderLayers renderLayer)
        {
            RenderLayer = renderLayer;
            Layers = new List<Image>();
        }
        public RenderLayers RenderLayer { get; }
        public List<Image> Layers { get; }
    }
}
