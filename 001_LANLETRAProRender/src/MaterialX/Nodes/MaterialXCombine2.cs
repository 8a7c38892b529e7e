using LANLETRA.ProRender.MaterialX.Values;

namespace LANLETRA.ProRender.MaterialX.Nodes
{
    /// <summary>
    /// combine2 node
    /// </summary>
    internal class MaterialXCombine2 : MaterialXNode
    {
        /// <summary>
        /// First operand
        /// </summary>
        public MaterialXFloat In1
        {
            // Returns null when "in1" is unset or not a MaterialXFloat, never throws.
            get { return GetValue("in1") as MaterialXFloat; }
            set { SetValue("in1", value); }
        }

        /// <summary>
        /// Second operand
        /// </summary>
        public MaterialXFloat In2
        {
            // Each float operand fills one component of the vector2 result.
            get { return GetValue("in2") as MaterialXFloat; }
            set { SetValue("in2", value); }
        }

        /// <summary>
        /// MaterialXCombine2 constructor
        /// </summary>
        /// <param name="container">Node container.</param>
        /// <param name="name">Node name.</param>
        public MaterialXCombine2(IMaterialXNodesContainer container, string name) :
            base(container, "combine2", name, "vector2")
        {
        }
    }
}
