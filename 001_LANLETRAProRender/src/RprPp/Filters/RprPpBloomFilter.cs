/*
 * Creates a bloom filter in a post-processing context and forwards radius, intensity and threshold
 * to it unchanged; input, output, running and destruction come from the base filter.
 */
namespace LANLETRA.ProRender.RprPp.Filters
{
    internal class RprPpBloomFilter : RprPpFilter
    {
        public RprPpBloomFilter(RprPpContext context) : base(context)
        {
            RprPp.Context.CreateBloomFilter(context.Ptr, out _ptr);
        }

        public void SetRadius(float radius)
        {
            RprPp.Filter.Bloom.SetRadius(Ptr, radius);
        }

        public void SetIntensity(float intensity)
        {
            RprPp.Filter.Bloom.SetIntensity(Ptr, intensity);
        }

        public void SetThreshold(float threshold)
        {
            RprPp.Filter.Bloom.SetThreshold(Ptr, threshold);
        }
    }
}
