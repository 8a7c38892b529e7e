/*
 * Creates a microfacet node whose color, normal, IOR and roughness setters each go through
 * SetInput, so a null argument clears the input and every value is recorded for CopyInputsTo.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes;

internal class RprMicrofacetNode : RprMaterialNode
{
    public RprMicrofacetNode(RprContext context)
        : base(context, MaterialNodeType.MICROFACET)
    {
    }

    public void SetColor(RprValue color)
    {
        SetInput(MaterialInput.COLOR, color);
    }

    public void SetNormal(RprValue normal)
    {
        SetInput(MaterialInput.NORMAL, normal);
    }

    public void SetIor(RprValue ior)
    {
        SetInput(MaterialInput.IOR, ior);
    }

    public void SetRoughness(RprValue roughness)
    {
        SetInput(MaterialInput.ROUGHNESS, roughness);
    }
}
