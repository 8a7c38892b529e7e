/*
 * Wraps an emissive material node whose only exposed input, its color, is set after construction.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes
{
    internal class RprEmissiveNode : RprMaterialNode
    {
        public RprEmissiveNode(RprContext context) : base(context, MaterialNodeType.EMISSIVE)
        {

        }

        public void SetColor(RprValue color) => SetInput(MaterialInput.COLOR, color);
    }
}
