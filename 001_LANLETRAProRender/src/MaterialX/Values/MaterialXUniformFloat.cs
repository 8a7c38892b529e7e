/*
 * A constant float input written as a value attribute. The invariant culture keeps a decimal
 * point, so 0.5 becomes "0.5".
 */
using System.Globalization;
using System.Xml;

namespace LANLETRA.ProRender.MaterialX.Values;

internal class MaterialXUniformFloat : MaterialXFloat
{
    private readonly float _value;

    public MaterialXUniformFloat(float value) => _value = value;

    public override void WriteValue(XmlWriter writer) => writer.WriteAttributeString("value", _value.ToString(CultureInfo.InvariantCulture));
}
