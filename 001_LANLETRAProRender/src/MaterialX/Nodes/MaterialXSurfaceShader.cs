/*
 * Base class for shader nodes whose output type is fixed to surfaceshader; subclasses supply only
 * the tag and name.
 */
using LANLETRA.ProRender.MaterialX.Values;

namespace LANLETRA.ProRender.MaterialX.Nodes
{
    abstract internal class MaterialXSurfaceShader : MaterialXNode
    {
        public MaterialXSurfaceShader(IMaterialXNodesContainer container, string tag, string name) : base(container, tag, name, "surfaceshader")
        {
        }
    }
}
