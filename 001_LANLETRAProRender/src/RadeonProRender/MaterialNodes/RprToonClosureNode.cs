/*
 * Creates a toon closure node; its only setter routes the color through SetInput, so null clears
 * it.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes;

internal class RprToonClosureNode : RprMaterialNode
{
    public RprToonClosureNode(RprContext context)
        : base(context, MaterialNodeType.TOON_CLOSURE)
    {
    }

    public void SetColor(RprValue value)
    {
        SetInput(MaterialInput.COLOR, value);
    }
}
