using System.Xml;

namespace LANLETRA.ProRender.MaterialX.Values;

internal class MaterialXNodeGraphColor3 : MaterialXColor3
{
    private readonly MaterialXOutput _value;

    public MaterialXNodeGraphColor3(MaterialXOutput value) => _value = value;

    /// <summary>
    /// Reads the value from a node graph output, named by graph and output.
    /// </summary>
    public override void WriteValue(XmlWriter writer)
    {
        writer.WriteAttributeString("nodegraph", _value.NodeGraph.Name);
        writer.WriteAttributeString("output", _value.Name);
    }
}
