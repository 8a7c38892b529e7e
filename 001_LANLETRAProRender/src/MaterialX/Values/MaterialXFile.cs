/*
 * Holds a file path as a MaterialX filename value and writes it unchanged as a value attribute.
 */
using System.Xml;

namespace LANLETRA.ProRender.MaterialX.Values;

internal class MaterialXFile : IMaterialXValue
{
    public const string TYPE = "filename";

    public string Type => TYPE;

    private readonly string _value;

    public MaterialXFile(string value) => _value = value;

    public void WriteValue(XmlWriter writer) => writer.WriteAttributeString("value", _value);
}
