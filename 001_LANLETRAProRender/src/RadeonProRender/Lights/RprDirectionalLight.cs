/*
 * Creates a native directional light in the given context and keeps its handle in the inherited
 * _ptr.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.Lights
{
    internal class RprDirectionalLight : RprLight
    {
        public RprDirectionalLight(RprContext context)
        {
            ContextCreateDirectionalLight(context.Ptr, out _ptr);
        }
    }
}
