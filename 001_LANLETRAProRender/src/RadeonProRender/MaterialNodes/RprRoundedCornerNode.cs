/*
 * Creates a rounded-corner node whose radius and sample count are both set by the constructor.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes;

internal class RprRoundedCornerNode : RprMaterialNode
{
    public RprRoundedCornerNode(RprContext context, float radius, uint samples)
        : base(context, MaterialNodeType.ROUNDED_CORNER)
    {
        SetRadius(radius);
        SetSamples(samples);
    }

    public void SetRadius(float radius)
    {
        // The radius fills the first of four float components and the other three are zero;
        // samples reaches SetInput through implicit conversion.
        SetInput(MaterialInput.RADIUS, new RprFloatValue(radius, 0f, 0f, 0f));
    }

    public void SetSamples(uint samples)
    {
        SetInput(MaterialInput.SAMPLES, samples);
    }
}
