using LANLETRA.ProRender.MaterialX.Values;

namespace LANLETRA.ProRender.MaterialX.Nodes
{
    /// <summary>
    /// dotproduct vector2 node
    /// </summary>
    internal class MaterialXDotProductVector2 : MaterialXNode
    {
        /// <summary>
        /// First operand
        /// </summary>
        public MaterialXVector2 In1
        {
            // Returns null when "in1" is unset or holds a value other than MaterialXVector2.
            get { return GetValue("in1") as MaterialXVector2; }
            set { SetValue("in1", value); }
        }

        /// <summary>
        /// Second operand
        /// </summary>
        public MaterialXVector2 In2
        {
            // The output type is "float" even though both operands are vector2.
            get { return GetValue("in2") as MaterialXVector2; }
            set { SetValue("in2", value); }
        }

        /// <summary>
        /// MaterialXDotProductVector2 constructor
        /// </summary>
        /// <param name="container">Node container.</param>
        /// <param name="name">Node name.</param>
        public MaterialXDotProductVector2(IMaterialXNodesContainer container, string name) :
            base(container, "dotproduct", name, "float")
        {
        }
    }
}
