using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender
{
    /// <summary>
    /// RPR material system class
    /// </summary>
    internal class RprMaterialSystem : RprObject
    {
        /// <summary>
        /// Constructor. Create material system
        /// </summary>
        /// <param name="context">Context</param>
        public RprMaterialSystem(RprContext context)
        {
            // There are no flags now
            const uint flags = 0;
            // Only one material system is made per context, which deletes it on dispose.
            ContextCreateMaterialSystem(context.Ptr, flags, out _ptr);
        }
    }
}
