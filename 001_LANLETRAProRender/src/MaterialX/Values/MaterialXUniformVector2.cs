/*
 * A constant vector2 input. Invariant formatting keeps decimal points, so commas separate only the
 * components and (1.5, 2) becomes "1.5, 2".
 */
using System.Globalization;
using System.Numerics;
using System.Xml;

namespace LANLETRA.ProRender.MaterialX.Values;

internal class MaterialXUniformVector2 : MaterialXVector2
{
    private readonly Vector2 _value;

    public MaterialXUniformVector2(Vector2 value) => _value = value;

    /// <summary>
    /// Written as "x, y".
    /// </summary>
    public override void WriteValue(XmlWriter writer) =>
        writer.WriteAttributeString("value", string.Format(CultureInfo.InvariantCulture, "{0}, {1}", _value.X, _value.Y));
}
