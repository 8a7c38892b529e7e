using System.Xml;

namespace LANLETRA.ProRender.MaterialX.Values;

/// <summary>
/// Any color3 value: a constant or a reference to a node or node graph output.
/// </summary>
internal abstract class MaterialXColor3 : IMaterialXValue
{
    public const string TYPE = "color3";

    public string Type => TYPE;

    public abstract void WriteValue(XmlWriter writer);
}
