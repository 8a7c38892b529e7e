/*
 * Creates a normal-map node; color, scale and base normal go through SetInput, which clears an
 * input given null and records each value in Inputs.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes;

internal class RprNormalMapNode : RprMaterialNode
{
    public RprNormalMapNode(RprContext context)
        : base(context, MaterialNodeType.NORMAL_MAP)
    {
    }

    public void SetColor(RprValue value)
    {
        SetInput(MaterialInput.COLOR, value);
    }

    public void SetScale(RprValue value)
    {
        SetInput(MaterialInput.SCALE, value);
    }

    public void SetBaseNormal(RprValue value)
    {
        SetInput(MaterialInput.BASE_NORMAL, value);
    }
}
