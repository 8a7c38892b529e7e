/*
 * Wraps a diffuse material node created without inputs, with setters that attach its color, normal
 * and roughness afterwards; none is required at construction.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes
{
    internal class RprDiffuseNode : RprMaterialNode
    {
        public RprDiffuseNode(RprContext context) : base(context, MaterialNodeType.DIFFUSE)
        {
        }

        public void SetColor(RprValue value) => SetInput(MaterialInput.COLOR, value);

        public void SetNormal(RprValue value) => SetInput(MaterialInput.NORMAL, value);

        public void SetRoughness(RprValue value) => SetInput(MaterialInput.ROUGHNESS, value);
    }
}
