/*
 * Links a vector2 input to another node, writing the node's name as a nodename attribute instead
 * of literal components.
 */
using System.Xml;
using LANLETRA.ProRender.MaterialX.Nodes;

namespace LANLETRA.ProRender.MaterialX.Values;

internal class MaterialXNodeVector2 : MaterialXVector2
{
    private readonly MaterialXNode _value;

    public MaterialXNodeVector2(MaterialXNode value) => _value = value;

    public override void WriteValue(XmlWriter writer) => writer.WriteAttributeString("nodename", _value.Name);
}
