/*
 * Creates a primvar lookup node and sets its key at once; the uint key reaches SetInput through
 * implicit conversion to RprValue.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes;

internal class RprPrimvarLookup : RprMaterialNode
{
    public RprPrimvarLookup(RprContext context, uint key)
        : base(context, MaterialNodeType.PRIMVAR_LOOKUP)
    {
        SetKey(key);
    }

    public void SetKey(uint key)
    {
        SetInput(MaterialInput.VALUE, key);
    }
}
