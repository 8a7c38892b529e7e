using LANLETRA.ProRender.MaterialX.Values;
using System.Collections.Generic;
using System.Xml;

namespace LANLETRA.ProRender.MaterialX.Nodes
{
    /// <summary>
    /// MaterialX node base class
    /// </summary>
    abstract internal class MaterialXNode : MaterialXObject, IMaterialXValue
    {
        /// <summary>
        /// The XML element name, such as "add" or "image", shared by several node classes.
        /// </summary>
        private readonly string _tag;
        protected override string Tag => _tag;

        /// <summary>
        /// Inputs are keyed by name, so each name appears at most once on a node.
        /// </summary>
        private readonly Dictionary<string, MaterialXInput> _inputs = new Dictionary<string, MaterialXInput>();

        public MaterialXNode(IMaterialXNodesContainer container, string tag, string name, string type) : base(name, type)
        {
            // The node registers itself while it is still being constructed, before _tag is
            // assigned.
            container.AddNode(this);
            _tag = tag;
        }

        /// <summary>
        /// Sets or removes input value
        /// </summary>
        /// <param name="name">Name of the input.</param>
        /// <param name="value">New input value. To remove value null can be passed.</param>
        protected void SetValue(string name, IMaterialXValue value)
        {
            // Removing first means the new input replaces the old one, and passing null leaves the
            // name unset.
            if (_inputs.ContainsKey(name))
            {
                _inputs.Remove(name);
            }

            if (value != null)
            {
                _inputs.Add(name, new MaterialXInput(name, value));
            }
        }

        /// <summary>
        /// Returns value of specified input or null.
        /// </summary>
        /// <param name="name">Name of the input.</param>
        /// <returns>Input value or null.</returns>
        protected IMaterialXValue GetValue(string name)
        {
            if (_inputs.TryGetValue(name, out MaterialXInput input))
            {
                return input.Value;
            }
            return null;
        }

#pragma warning disable HAA0605 // foreach alloc

        protected override void WriteContent(XmlWriter writer)
        {
            // Inputs are written in dictionary enumeration order, not grouped by declaration
            // order.
            foreach (MaterialXInput x in _inputs.Values)
            {
                x?.Write(writer);
            }
        }

#pragma warning restore HAA0605 // foreach alloc

        /// <summary>
        /// When a node is used as another node's input, only a nodename reference is written, not
        /// its content.
        /// </summary>
        public void WriteValue(XmlWriter writer)
        {
            writer.WriteAttributeString("nodename", Name);
        }
    }
}
