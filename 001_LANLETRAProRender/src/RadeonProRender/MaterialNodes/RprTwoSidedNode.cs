/*
 * Creates a two-sided node; front and back face values go through SetInput, so each is recorded
 * and a null value clears that side.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes;

internal class RprTwoSidedNode : RprMaterialNode
{
    public RprTwoSidedNode(RprContext context)
        : base(context, MaterialNodeType.TWOSIDED)
    {
    }

    public void SetFrontFace(RprValue frontFace)
    {
        SetInput(MaterialInput.FRONTFACE, frontFace);
    }

    public void SetBackFace(RprValue backFace)
    {
        SetInput(MaterialInput.BACKFACE, backFace);
    }
}
