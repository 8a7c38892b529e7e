using System.Xml;
using LANLETRA.ProRender.MaterialX.Values;

namespace LANLETRA.ProRender.MaterialX
{
    /// <summary>
    /// One input of a node: &lt;input name=".." type=".." /&gt; with the value's own attributes.
    /// </summary>
    internal class MaterialXInput : MaterialXObject
    {
        public IMaterialXValue Value { get; }

        protected override string Tag => "input";

        public MaterialXInput(string name, IMaterialXValue value) : base(name, value.Type)
        {
            Value = value;
        }

        protected override void WriteContent(XmlWriter writer)
        {
            Value.WriteValue(writer);
        }
    }
}
