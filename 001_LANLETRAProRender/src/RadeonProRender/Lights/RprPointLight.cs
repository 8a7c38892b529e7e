/*
 * Creates a native point light in the given context and keeps its handle in the inherited _ptr.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.Lights
{
    internal class RprPointLight : RprLight
    {
        public RprPointLight(RprContext context)
        {
            ContextCreatePointLight(context.Ptr, out _ptr);
        }
    }
}
