/*
 * Links a vector3 input to another node, writing the node's name as a nodename attribute instead
 * of literal components.
 */
using System.Xml;
using LANLETRA.ProRender.MaterialX.Nodes;

namespace LANLETRA.ProRender.MaterialX.Values;

internal class MaterialXNodeVector3 : MaterialXVector3
{
    private readonly MaterialXNode _value;

    public MaterialXNodeVector3(MaterialXNode value) => _value = value;

    public override void WriteValue(XmlWriter writer) => writer.WriteAttributeString("nodename", _value.Name);
}
