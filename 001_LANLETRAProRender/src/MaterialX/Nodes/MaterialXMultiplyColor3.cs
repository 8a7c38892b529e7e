using LANLETRA.ProRender.MaterialX.Values;

namespace LANLETRA.ProRender.MaterialX.Nodes
{
    /// <summary>
    /// multiply node
    /// </summary>
    internal class MaterialXMultiplyColor3 : MaterialXNode
    {
        /// <summary>
        /// First operand
        /// </summary>
        public MaterialXColor3 In1
        {
            // Returns null when "in1" is unset or not a MaterialXColor3.
            get { return GetValue("in1") as MaterialXColor3; }
            set { SetValue("in1", value); }
        }

        /// <summary>
        /// Second operand
        /// </summary>
        public MaterialXColor3 In2
        {
            // Setting null removes the "in2" input from the written node.
            get { return GetValue("in2") as MaterialXColor3; }
            set { SetValue("in2", value); }
        }

        /// <summary>
        /// MaterialXMultiplyColor3 constructor
        /// </summary>
        /// <param name="container">Node container.</param>
        /// <param name="name">Node name.</param>
        public MaterialXMultiplyColor3(IMaterialXNodesContainer container, string name) :
            base(container, "multiply", name, "color3")
        {
        }
    }
}
