/*
 * Gives the viewport its own transactor type: ViewportTransactor only passes the renderer API
 * provider to the Transactor base and exposes it as IViewportTransactor, adding no behaviour of
 * its own.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;

namespace Daldarix.Raytrace.Drawing.Viewer.View
{
    public class ViewportTransactor : Transactor, IViewportTransactor
    {
        public ViewportTransactor(IRendererApiProvider rendererApiProvider)
            : base(rendererApiProvider)
        {
        }
    }
}
