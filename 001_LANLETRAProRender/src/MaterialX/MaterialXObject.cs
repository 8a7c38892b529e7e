using System.Xml;

namespace LANLETRA.ProRender.MaterialX
{
    /// <summary>
    /// A named MaterialX element: written as &lt;Tag name=".." type=".."&gt; followed by its
    /// content. Type is left out when null.
    /// </summary>
    internal abstract class MaterialXObject
    {
        public string Name { get; }

        public string Type { get; }

        protected abstract string Tag { get; }

        protected MaterialXObject(string name, string type)
        {
            Name = name;
            Type = type;
        }

        /// <summary>
        /// Writes attributes beyond name and type, then child elements.
        /// </summary>
        protected abstract void WriteContent(XmlWriter writer);

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(Tag);
            writer.WriteAttributeString("name", Name);
            if (Type != null)
            {
                writer.WriteAttributeString("type", Type);
            }
            WriteContent(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The name, so objects can be used where element names are composed.
        /// </summary>
        public override string ToString() => Name;
    }
}
