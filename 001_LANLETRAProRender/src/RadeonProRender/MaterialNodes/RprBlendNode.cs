/*
 * Wraps a blend material node that mixes two inputs by a weight; all three are given at
 * construction and can be replaced later through the setters.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes
{
    internal class RprBlendNode : RprMaterialNode
    {
        public RprBlendNode(RprContext context, RprValue a, RprValue b, RprValue weight) : base(context, MaterialNodeType.BLEND)
        {
            // Unlike the arithmetic node, no argument is checked for null before being set.
            SetColor0(a);
            SetColor1(b);
            SetWeight(weight);
        }

        public void SetColor0(RprValue value) => SetInput(MaterialInput.COLOR0, value);

        public void SetColor1(RprValue value) => SetInput(MaterialInput.COLOR1, value);

        public void SetWeight(RprValue value) => SetInput(MaterialInput.WEIGHT, value);
    }
}
