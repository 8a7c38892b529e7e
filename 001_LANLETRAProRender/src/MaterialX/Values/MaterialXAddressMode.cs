/*
 * Holds one MaterialX address mode and writes it as a value attribute whose reported type is
 * string.
 */
using System.Xml;

namespace LANLETRA.ProRender.MaterialX.Values;

internal class MaterialXAddressMode : IMaterialXValue
{
    public string Type => "string";

    private readonly string _value;
    /// <summary>
    /// Private constructor: Clamp and Periodic are the only ways to create an instance.
    /// </summary>
    private MaterialXAddressMode(string value) => _value = value;

    public void WriteValue(XmlWriter writer) => writer.WriteAttributeString("value", _value);

    public static MaterialXAddressMode Clamp() => new("clamp");
    public static MaterialXAddressMode Periodic() => new("periodic");
}
