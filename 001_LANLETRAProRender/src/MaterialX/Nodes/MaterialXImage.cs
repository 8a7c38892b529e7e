using LANLETRA.ProRender.MaterialX.Values;

namespace LANLETRA.ProRender.MaterialX.Nodes
{
    /// <summary>
    /// Image node
    /// </summary>
    internal class MaterialXImage : MaterialXNode
    {
        /// <summary>
        /// File path
        /// </summary>
        public MaterialXFile File
        {
            // Returns null when no file is set or the stored value is not a MaterialXFile.
            get { return GetValue("file") as MaterialXFile; }
            set { SetValue("file", value); }
        }
        
        /// <summary>
        /// Address mode for U coorindates
        /// </summary>
        public MaterialXAddressMode UAddressMode
        {
            // U and V address modes are stored under separate input names and can be set
            // independently.
            get { return GetValue("uaddressmode") as MaterialXAddressMode; }
            set { SetValue("uaddressmode", value); }
        }

        /// <summary>
        /// Address mode for V coorindates
        /// </summary>
        public MaterialXAddressMode VAddressMode
        {
            get { return GetValue("vaddressmode") as MaterialXAddressMode; }
            set { SetValue("vaddressmode", value); }
        }

        /// <summary>
        /// texture coordinates
        /// </summary>
        public MaterialXVector2 Texcoord
        {
            // Texcoord accepts a vector2 value, which can also be a node whose output type is
            // vector2.
            get { return GetValue("texcoord") as MaterialXVector2; }
            set { SetValue("texcoord", value); }
        }

        /// <summary>
        /// Image node constructor
        /// </summary>
        /// <param name="container">Node container.</param>
        /// <param name="name">Node name.</param>
        /// <param name="type">Material type.</param>
        public MaterialXImage(IMaterialXNodesContainer container, string name, string type) :
            base(container, "image", name, type)
        {
        }
    }
}
