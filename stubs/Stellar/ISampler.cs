// Stand-in for the Stellar engine binding: the sampler interface of bound textures.
namespace StellarEngine
{
    /// <summary>
    /// A texture sampler. Wrap codes: 0 periodic, 1 constant, 2 clamp, 3 mirrored.
    /// </summary>
    public interface ISampler
    {
        void SetWrapUV(int wrapU, int wrapV);
    }
}
