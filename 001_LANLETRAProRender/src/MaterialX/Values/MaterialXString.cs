/*
 * Holds a plain MaterialX string and writes it unchanged as a value attribute of type string.
 */
using System.Xml;

namespace LANLETRA.ProRender.MaterialX.Values;

internal class MaterialXString : IMaterialXValue
{
    public const string TYPE = "string";

    public string Type => TYPE;

    private readonly string _value;

    public MaterialXString(string value) => _value = value;

    public void WriteValue(XmlWriter writer) => writer.WriteAttributeString("value", _value);
}
