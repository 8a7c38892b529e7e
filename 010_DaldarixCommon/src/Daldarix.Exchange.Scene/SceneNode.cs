using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Scene
{
    /// <summary>
    /// A node of an imported scene tree. Sent by reference, so a node received over the wire still knows its
    /// parent and the whole tree. <see cref="InternalData"/> belongs to the importer that made the node.
    /// </summary>
    [DataContract(IsReference = true)]
    public class SceneNode
    {
        [DataMember]
        private List<SceneNode> _children = new List<SceneNode>();

        public SceneNode(SceneNodeId id, string name)
        {
            Id = id;
            Name = name;
        }

        [DataMember]
        public SceneNodeId Id { get; private set; }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public SceneNode Parent { get; private set; }

        public IEnumerable<SceneNode> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// The importer's own data for this node (what <c>FetchData</c> reads the node's data from).
        /// </summary>
        [DataMember]
        public object InternalData { get; set; }

        /// <summary>
        /// Makes the node a child of this node.
        /// </summary>
        public void AddChild(SceneNode child)
        {
            child.Parent = this;
            _children.Add(child);
        }

        public override string ToString()
        {
            return "SceneNode \"" + Name + "\" (" + Id + ")";
        }
    }
}
