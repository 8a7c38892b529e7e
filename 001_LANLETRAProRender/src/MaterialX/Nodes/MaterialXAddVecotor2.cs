using LANLETRA.ProRender.MaterialX.Values;

namespace LANLETRA.ProRender.MaterialX.Nodes
{
    /// <summary>
    /// add vector2 node
    /// </summary>
    internal class MaterialXAddVecotor2 : MaterialXNode
    {
        /// <summary>
        /// First operand
        /// </summary>
        public MaterialXVector2 In1
        {
            // The "as" cast yields null both when the input is unset and when it holds another
            // value type.
            get { return GetValue("in1") as MaterialXVector2; }
            // Assigning null removes the "in1" input, so it is not written out at all.
            set { SetValue("in1", value); }
        }

        /// <summary>
        /// Second operand
        /// </summary>
        public MaterialXVector2 In2
        {
            // Returns null when "in2" is unset or holds a value that is not a MaterialXVector2.
            get { return GetValue("in2") as MaterialXVector2; }
            set { SetValue("in2", value); }
        }

        /// <summary>
        /// MaterialXAddVecotor2 constructor
        /// </summary>
        /// <param name="container">Node container.</param>
        /// <param name="name">Node name.</param>
        public MaterialXAddVecotor2(IMaterialXNodesContainer container, string name) :
            base(container, "add", name, "vector2")
        {
        }
    }
}
