/*
 * A constant color3 input. Components use the invariant culture, so (0.5, 1, 0.25) is written
 * "0.5, 1, 0.25" even where commas mark decimals.
 */
using System.Globalization;
using System.Xml;
using Daldarix.Common.Base.Types;

namespace LANLETRA.ProRender.MaterialX.Values;

internal class MaterialXUniformColor3 : MaterialXColor3
{
    private readonly Color3F _value;

    public MaterialXUniformColor3(Color3F value) => _value = value;

    /// <summary>
    /// Written as "r, g, b".
    /// </summary>
    public override void WriteValue(XmlWriter writer) =>
        writer.WriteAttributeString("value", string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", _value.R, _value.G, _value.B));
}
