/*
 * Collects the node graphs and top-level nodes of one MaterialX document and writes them as XML.
 * Nodes and graphs can be added in any order. Write emits every graph before any top-level node,
 * each group in the order it was added, inside one materialx root element that carries the
 * version.
 */
using System.Collections.Generic;
using System.Xml;
using LANLETRA.ProRender.MaterialX.Nodes;

namespace LANLETRA.ProRender.MaterialX
{
    /// <summary>
    /// A MaterialX document: node graphs, then top-level nodes, in the order they were added.
    /// </summary>
    internal class MaterialXDocument : IMaterialXNodesContainer
    {
        private readonly List<MaterialXNodeGraph> _nodeGraphs = new List<MaterialXNodeGraph>();
        private readonly List<MaterialXNode> _nodes = new List<MaterialXNode>();

        public string Version { get; }

        public MaterialXDocument(string version)
        {
            Version = version;
        }

        /// <summary>
        /// Nodes added here are top-level. Nodes that belong to a graph are added to that graph
        /// instead.
        /// </summary>
        public void AddNode(MaterialXNode node)
        {
            _nodes.Add(node);
        }

        /// <summary>
        /// MaterialXNodeGraph's constructor calls this, so a new graph is already registered.
        /// </summary>
        public void AddNodeGraph(MaterialXNodeGraph nodeGraph)
        {
            _nodeGraphs.Add(nodeGraph);
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("materialx");
            writer.WriteAttributeString("version", Version);
            foreach (var nodeGraph in _nodeGraphs)
            {
                nodeGraph.Write(writer);
            }
            foreach (var node in _nodes)
            {
                node.Write(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }
    }
}
