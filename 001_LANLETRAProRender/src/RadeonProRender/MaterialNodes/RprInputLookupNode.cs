/*
 * Wraps an input lookup material node; the lookup kind, chosen once at construction, goes into the
 * VALUE input and no setter changes it afterwards.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes
{

    internal class RprInputLookupNode : RprMaterialNode
    {
        public RprInputLookupNode(RprContext context, MaterialNodeLookup materialNodeLookup) : base(context, MaterialNodeType.INPUT_LOOKUP)
        {
            SetInput(MaterialInput.VALUE, materialNodeLookup);
        }
    }
}
