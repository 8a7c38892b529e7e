/*
 * Wraps a bump map material node created without inputs; the color source, scale and base normal
 * are each attached later through their own setter.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes
{
    internal class RprBumpMapNode : RprMaterialNode
    {
        public RprBumpMapNode(RprContext context) : base(context, MaterialNodeType.BUMP_MAP)
        {
        }

        public void SetColor(RprValue value) => SetInput(MaterialInput.COLOR, value);

        public void SetScale(RprValue value) => SetInput(MaterialInput.SCALE, value);

        public void SetBaseNormal(RprValue value) => SetInput(MaterialInput.BASE_NORMAL, value);
    }
}
