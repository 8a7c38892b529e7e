using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.Lights
{
    internal class RprIESLight : RprLight
    {
        public RprIESLight(RprContext context)
        {
            ContextCreateIESLight(context.Ptr, out _ptr);
        }

        /// <summary>
        /// Builds the light's profile image, width x height, from the text of an IES file.
        /// </summary>
        public void SetImageFromIESdata(string iesData, int imageWidth, int imageHeight)
        {
            IESLightSetImageFromIESdata(Ptr, iesData, imageWidth, imageHeight);
        }
    }
}
