/*
 * Creates a compositing filter in a post-processing context and binds several input images to it
 * by native handle, alongside shadow intensity, tile offset and a background colour with its
 * weight. Setters pass values unchanged with no checks here, and the getters read the current
 * values back from the native filter through out parameters.
 */
using Daldarix.Common.Base.Types;

namespace LANLETRA.ProRender.RprPp.Filters
{
    internal class RprPpComposeColorShadowReflectionFilter : RprPpFilter
    {
        public RprPpComposeColorShadowReflectionFilter(RprPpContext context) : base(context)
        {
            RprPp.Context.CreateComposeColorShadowReflectionFilter(context.Ptr, out _ptr);
        }

        /// <summary>
        /// Only the native handle is passed; the filter keeps no reference to the managed image, so
        /// the caller must keep that image undisposed for as long as the filter may run, since
        /// disposing it destroys the native image.
        /// </summary>
        public void SetAovOpacity(RprPpImage image)
        {
            RprPp.Filter.ComposeColorShadowReflection.SetAovOpacity(Ptr, image.Ptr);
        }

        public void SetAovShadowCatcher(RprPpImage image)
        {
            RprPp.Filter.ComposeColorShadowReflection.SetAovShadowCatcher(Ptr, image.Ptr);
        }

        public void SetAovReflectionCatcher(RprPpImage image)
        {
            RprPp.Filter.ComposeColorShadowReflection.SetAovReflectionCatcher(Ptr, image.Ptr);
        }

        public void SetAovMattePass(RprPpImage image)
        {
            RprPp.Filter.ComposeColorShadowReflection.SetAovMattePass(Ptr, image.Ptr);
        }

        public void SetAovBackground(RprPpImage image)
        {
            RprPp.Filter.ComposeColorShadowReflection.SetAovBackground(Ptr, image.Ptr);
        }

        public void SetTileOffset(uint x, uint y)
        {
            RprPp.Filter.ComposeColorShadowReflection.SetTileOffset(Ptr, x, y);
        }

        public void SetShadowIntensity(float shadowIntensity)
        {
            RprPp.Filter.ComposeColorShadowReflection.SetShadowIntensity(Ptr, shadowIntensity);
        }

        /// <summary>
        /// The colour is given as three separate floats, and GetNotRefractiveBackgroundColor
        /// returns it the same way.
        /// </summary>
        public void SetNotRefractiveBackgroundColor(float x, float y, float z)
        {
            RprPp.Filter.ComposeColorShadowReflection.SetNotRefractiveBackgroundColor(Ptr, x, y, z);
        }

        public void SetNotRefractiveBackgroundColorWeight(float weight)
        {
            RprPp.Filter.ComposeColorShadowReflection.SetNotRefractiveBackgroundColorWeight(Ptr, weight);
        }

        /// <summary>
        /// Both coordinates come back through out parameters filled by the native call.
        /// </summary>
        public void GetTileOffset(out uint x, out uint y)
        {
            RprPp.Filter.ComposeColorShadowReflection.GetTileOffset(Ptr, out x, out y);
        }

        public float GetShadowIntensity()
        {
            RprPp.Filter.ComposeColorShadowReflection.GetShadowIntensity(Ptr, out var shadowIntensity);
            return shadowIntensity;
        }

        public void GetNotRefractiveBackgroundColor(out float x, out float y, out float z)
        {
            RprPp.Filter.ComposeColorShadowReflection.GetNotRefractiveBackgroundColor(Ptr, out x, out y, out z);
        }

        public float GetNotRefractiveBackgroundColorWeight()
        {
            RprPp.Filter.ComposeColorShadowReflection.GetNotRefractiveBackgroundColorWeight(Ptr, out var weight);
            return weight;
        }
    }
}
