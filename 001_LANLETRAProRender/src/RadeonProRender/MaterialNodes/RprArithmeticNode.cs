/*
 * Wraps a Radeon ProRender arithmetic material node: the operation is fixed at construction and up
 * to three color operands feed it.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes
{
    internal class RprArithmeticNode : RprMaterialNode
    {
        public RprArithmeticNode(RprContext context, MaterialNodeOp materialNodeOp, RprValue color0 = null, RprValue color1 = null, RprValue color2 = null) : base(context, MaterialNodeType.ARITHMETIC)
        {
            SetInput(MaterialInput.OP, materialNodeOp);

            // Operands left null are skipped, so that input is not set here and can be supplied
            // later through the matching setter.
            if (color0 != null) SetColor0(color0);
            if (color1 != null) SetColor1(color1);
            if (color2 != null) SetColor2(color2);
        }

        public void SetColor0(RprValue color0) => SetInput(MaterialInput.COLOR0, color0);

        public void SetColor1(RprValue color1) => SetInput(MaterialInput.COLOR1, color1);

        public void SetColor2(RprValue color2) => SetInput(MaterialInput.COLOR2, color2);
    }
}
