/*
 * Wraps a value-blend material node; it takes the same two inputs and weight as the blend node,
 * but is created with the BLEND_VALUE node type.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes
{
    internal class RprBlendValueNode : RprMaterialNode
    {
        public RprBlendValueNode(RprContext context, RprValue a, RprValue b, RprValue weight) : base(context, MaterialNodeType.BLEND_VALUE)
        {
            // Each of the three inputs is set unconditionally, null included.
            SetColor0(a);
            SetColor1(b);
            SetWeight(weight);
        }

        public void SetColor0(RprValue value) => SetInput(MaterialInput.COLOR0, value);

        public void SetColor1(RprValue value) => SetInput(MaterialInput.COLOR1, value);

        public void SetWeight(RprValue value) => SetInput(MaterialInput.WEIGHT, value);
    }
}
