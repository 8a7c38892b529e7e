/*
 * Links a color3 input to another node by writing that node's name as a nodename attribute instead
 * of a literal color.
 */
using System.Xml;
using LANLETRA.ProRender.MaterialX.Nodes;

namespace LANLETRA.ProRender.MaterialX.Values;

internal class MaterialXNodeColor3 : MaterialXColor3
{
    private readonly MaterialXNode _value;

    public MaterialXNodeColor3(MaterialXNode value) => _value = value;

    public override void WriteValue(XmlWriter writer) => writer.WriteAttributeString("nodename", _value.Name);
}
