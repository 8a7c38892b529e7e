using LANLETRA.ProRender.MaterialX.Values;

namespace LANLETRA.ProRender.MaterialX.Nodes
{
    /// <summary>
    /// Convert float value to color3 node
    /// </summary>
    internal class MaterialXConvertFloatToColor3 : MaterialXNode
    {
        /// <summary>
        /// Input value
        /// </summary>
        public MaterialXFloat In
        {
            // Returns null when "in" is unset or holds a value other than MaterialXFloat.
            get { return GetValue("in") as MaterialXFloat; }
            // Null removes the input, so the convert node is written with no "in" element.
            set { SetValue("in", value); }
        }

        /// <summary>
        /// MaterialXConvertFloatToColor3 constructor
        /// </summary>
        /// <param name="container">Node container.</param>
        /// <param name="name">Node name</param>
        public MaterialXConvertFloatToColor3(IMaterialXNodesContainer container, string name) :
            base(container, "convert", name, "color3")
        {
        }
    }
}
