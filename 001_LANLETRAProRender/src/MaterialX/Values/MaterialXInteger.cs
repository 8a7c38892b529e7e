/*
 * A constant integer input written as a value attribute with the invariant culture, so -12 becomes
 * "-12" in any locale.
 */
using System.Globalization;
using System.Xml;

namespace LANLETRA.ProRender.MaterialX.Values;

internal class MaterialXInteger : IMaterialXValue
{
    public const string TYPE = "integer";

    public string Type => TYPE;

    private readonly int _value;

    public MaterialXInteger(int value) => _value = value;

    public void WriteValue(XmlWriter writer) => writer.WriteAttributeString("value", _value.ToString(CultureInfo.InvariantCulture));
}
