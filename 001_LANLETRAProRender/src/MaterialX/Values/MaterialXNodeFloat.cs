/*
 * Links a float input to another node: WriteValue emits a nodename attribute naming that node
 * rather than a literal number.
 */
using System.Xml;
using LANLETRA.ProRender.MaterialX.Nodes;

namespace LANLETRA.ProRender.MaterialX.Values;

internal class MaterialXNodeFloat : MaterialXFloat
{
    private readonly MaterialXNode _value;

    public MaterialXNodeFloat(MaterialXNode value) => _value = value;
    /// <summary>
    /// Name is read when writing, so a later rename of the node is reflected in the output.
    /// </summary>
    public override void WriteValue(XmlWriter writer) => writer.WriteAttributeString("nodename", _value.Name);
}
