using LANLETRA.ProRender.MaterialX.Values;

namespace LANLETRA.ProRender.MaterialX.Nodes
{
    /// <summary>
    /// surface material node
    /// </summary>
    internal class MaterialXSurfaceMaterial : MaterialXNode
    {
        /// <summary>
        /// Node input value
        /// </summary>
        public MaterialXSurfaceShader SurfaceShader
        {
            // A hard cast, unlike the other getters; it returns null when unset but throws if
            // another value type is stored.
            get { return (MaterialXSurfaceShader)GetValue("surfaceshader"); }
            set { SetValue("surfaceshader", value); }
        }

        /// <summary>
        /// MaterialXSurfaceMaterial constructor
        /// </summary>
        /// <param name="container">Node container.</param>
        /// <param name="name">Node name.</param>
        public MaterialXSurfaceMaterial(IMaterialXNodesContainer container, string name) :
            base(container, "surfacematerial", name, "material")
        {
        }
    }
}
