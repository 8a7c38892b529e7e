using System.Xml;
using LANLETRA.ProRender.MaterialX.Nodes;

namespace LANLETRA.ProRender.MaterialX
{
    /// <summary>
    /// A node graph output: &lt;output name=".." type=".." nodename=".." /&gt;, typed like its node.
    /// </summary>
    internal class MaterialXOutput : MaterialXObject
    {
        private readonly MaterialXNode _node;

        public MaterialXNodeGraph NodeGraph { get; }

        protected override string Tag => "output";

        public MaterialXOutput(MaterialXNodeGraph nodeGraph, string name, MaterialXNode node) : base(name, node.Type)
        {
            NodeGraph = nodeGraph;
            _node = node;
        }

        protected override void WriteContent(XmlWriter writer)
        {
            writer.WriteAttributeString("nodename", _node.Name);
        }
    }
}
