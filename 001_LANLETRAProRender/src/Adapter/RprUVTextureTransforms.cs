using Daldarix.Common.Interfaces.Raytrace;

namespace LANLETRA.ProRender.Adapter
{
    /// <summary>
    /// Texture projection transforms of the ProRender backend; its cylindrical and spherical
    /// mapping spaces match the framework's, so the base transforms apply.
    /// </summary>
    internal class RprUVTextureTransforms : RendererUVTextureTransforms
    {
    }
}
