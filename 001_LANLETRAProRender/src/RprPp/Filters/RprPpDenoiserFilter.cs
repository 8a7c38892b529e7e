/*
 * Creates a denoising filter in a post-processing context and binds two extra input images to it
 * by native handle, on top of the base filter's input and output.
 */
namespace LANLETRA.ProRender.RprPp.Filters
{
    internal class RprPpDenoiserFilter : RprPpFilter
    {
        public RprPpDenoiserFilter(RprPpContext context) : base(context)
        {
            RprPp.Context.CreateDenoiserFilter(context.Ptr, out _ptr);
        }

        public void SetAovAlbedo(RprPpImage image)
        {
            RprPp.Filter.Denoiser.SetAovAlbedo(Ptr, image.Ptr);
        }

        public void SetAovNormal(RprPpImage image)
        {
            RprPp.Filter.Denoiser.SetAovNormal(Ptr, image.Ptr);
        }
    }
}
