using Daldarix.Common.Interfaces.Raytrace;

namespace LANLETRA.ProRender.Adapter
{
    /// <summary>
    /// Decal projector transforms of the ProRender backend; decals are projected in the material
    /// graph (RprDecalMaterial), so nothing is added to the base.
    /// </summary>
    internal class RprProjectorTransforms : RendererProjectorTransforms
    {
    }
}
