using LANLETRA.ProRender.MaterialX.Values;

namespace LANLETRA.ProRender.MaterialX.Nodes
{
    /// <summary>
    /// texcoord node
    /// </summary>
    internal class MaterialXTexcoord : MaterialXNode
    {
        /// <summary>
        /// Texture coordinate index
        /// </summary>
        public MaterialXInteger Index
        {
            // Returns null when the index is unset or not a MaterialXInteger.
            get { return GetValue("index") as MaterialXInteger; }
            set { SetValue("index", value); }
        }

        /// <summary>
        /// MaterialXTexcoord constructor
        /// </summary>
        /// <param name="container">Node container.</param>
        /// <param name="name">Node name.</param>
        public MaterialXTexcoord(IMaterialXNodesContainer container, string name) :
            base(container, "texcoord", name, "vector2")
        {
        }
    }
}
