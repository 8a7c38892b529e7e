using LANLETRA.ProRender.MaterialX.Values;

namespace LANLETRA.ProRender.MaterialX.Nodes
{
    /// <summary>
    /// Normal map node
    /// </summary>
    internal class MaterialXNormalMap : MaterialXNode
    {
        /// <summary>
        /// Per-pixel normal xyz coordinates
        /// </summary>
        public MaterialXNodeVector3 In
        {
            // Only a MaterialXNodeVector3 is accepted, not a plain vector3 value.
            get { return GetValue("in") as MaterialXNodeVector3; }
            set { SetValue("in", value); }
        }

        /// <summary>
        /// Multiplier for the influence of the normal map
        /// </summary>
        public MaterialXUniformFloat Scale
        {
            // Scale is stored as a MaterialXUniformFloat.
            get { return GetValue("scale") as MaterialXUniformFloat; }
            set { SetValue("scale", value); }
        }

        /// <summary>
        /// Normal map node constructor.
        /// </summary>
        /// <param name="container">Node container.</param>
        /// <param name="name">Node name.</param>
        public MaterialXNormalMap(IMaterialXNodesContainer container, string name) :
            base(container, "normalmap", name, "vector3")
        {
        }
    }
}
