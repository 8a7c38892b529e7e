/*
 * Creates a compositing filter in a post-processing context that takes one image by native handle
 * plus a tile offset and shadow intensity. Values pass unchanged to the native filter and are read
 * back from it, not from any managed copy.
 */
namespace LANLETRA.ProRender.RprPp.Filters
{
    internal class RprPpComposeOpacityShadowFilter : RprPpFilter
    {
        public RprPpComposeOpacityShadowFilter(RprPpContext context) : base(context)
        {
            RprPp.Context.CreateComposeOpacityShadowFilter(context.Ptr, out _ptr);
        }

        /// <summary>
        /// Only the handle reaches the native filter, so the image must stay undisposed while the
        /// filter may run.
        /// </summary>
        public void SetAovShadowCatcher(RprPpImage image)
        {
            RprPp.Filter.ComposeOpacityShadowFilter.SetAovShadowCatcher(Ptr, image.Ptr);
        }

        public void SetTileOffset(uint x, uint y)
        {
            RprPp.Filter.ComposeOpacityShadowFilter.SetTileOffset(Ptr, x, y);
        }

        public void SetShadowIntensity(float shadowIntensity)
        {
            RprPp.Filter.ComposeOpacityShadowFilter.SetShadowIntensity(Ptr, shadowIntensity);
        }

        public void GetTileOffset(out uint x, out uint y)
        {
            RprPp.Filter.ComposeOpacityShadowFilter.GetTileOffset(Ptr, out x, out y);
        }

        public float GetShadowIntensity()
        {
            RprPp.Filter.ComposeOpacityShadowFilter.GetShadowIntensity(Ptr, out var shadowIntensity);
            return shadowIntensity;
        }
    }
}
