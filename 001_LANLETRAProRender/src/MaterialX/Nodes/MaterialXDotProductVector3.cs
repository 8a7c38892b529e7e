using LANLETRA.ProRender.MaterialX.Values;

namespace LANLETRA.ProRender.MaterialX.Nodes
{
    /// <summary>
    /// dotproduct vector3 node
    /// </summary>
    internal class MaterialXDotProductVector3 : MaterialXNode
    {
        /// <summary>
        /// First operand
        /// </summary>
        public MaterialXVector3 In1
        {
            // Returns null when the input is unset or of another value type.
            get { return GetValue("in1") as MaterialXVector3; }
            set { SetValue("in1", value); }
        }

        /// <summary>
        /// Second operand
        /// </summary>
        public MaterialXVector3 In2
        {
            // The node's output type is "float" even though both operands are vector3.
            get { return GetValue("in2") as MaterialXVector3; }
            set { SetValue("in2", value); }
        }

        /// <summary>
        /// MaterialXDotProductVector3 constructor
        /// </summary>
        /// <param name="container">Node container.</param>
        /// <param name="name">Node name.</param>
        public MaterialXDotProductVector3(IMaterialXNodesContainer container, string name) :
            base(container, "dotproduct", name, "float")
        {
        }
    }
}
