/*
 * Creates a transparent node and sets its color in the constructor, where a null color clears the
 * input.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes;

internal class RprTransparentNode : RprMaterialNode
{
    public RprTransparentNode(RprContext context, RprValue color)
        : base(context, MaterialNodeType.TRANSPARENT)
    {
        SetColor(color);
    }

    public void SetColor(RprValue color)
    {
        SetInput(MaterialInput.COLOR, color);
    }
}
