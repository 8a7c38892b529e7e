using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.Stellar.Adapter.Api
{
    /// <summary>
    /// Stellar's texture projections use the default cylindrical and spherical frames.
    /// </summary>
    public class StellarUVTextureTransforms : RendererUVTextureTransforms
    {
    }

    /// <summary>
    /// Stellar places decal projectors itself (StellarDecalUtils), so no extra transforms apply.
    /// </summary>
    public class StellarProjectorTransforms : RendererProjectorTransforms
    {
    }
}
