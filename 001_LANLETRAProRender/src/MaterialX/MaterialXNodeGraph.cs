using System.Collections.Generic;
using System.Xml;
using LANLETRA.ProRender.MaterialX.Nodes;

namespace LANLETRA.ProRender.MaterialX
{
    /// <summary>
    /// A node graph of a document; other nodes read its results through its outputs.
    /// </summary>
    internal class MaterialXNodeGraph : MaterialXObject, IMaterialXNodesContainer
    {
        private readonly List<MaterialXNode> _nodes = new List<MaterialXNode>();
        private readonly List<MaterialXOutput> _outputs = new List<MaterialXOutput>();

        protected override string Tag => "nodegraph";

        /// <summary>
        /// The graph adds itself to the document.
        /// </summary>
        public MaterialXNodeGraph(MaterialXDocument document, string name) : base(name, null)
        {
            document.AddNodeGraph(this);
        }

        public void AddNode(MaterialXNode node)
        {
            _nodes.Add(node);
        }

        /// <summary>
        /// Exposes a node of this graph as a named output.
        /// </summary>
        public MaterialXOutput AddOutput(string name, MaterialXNode node)
        {
            var output = new MaterialXOutput(this, name, node);
            _outputs.Add(output);
            return output;
        }

        protected override void WriteContent(XmlWriter writer)
        {
            foreach (var node in _nodes)
            {
                node.Write(writer);
            }
            foreach (var output in _outputs)
            {
                output.Write(writer);
            }
        }
    }
}
