using System.Xml;

namespace LANLETRA.ProRender.MaterialX.Values;

/// <summary>
/// Any vector2 value: a constant or a reference to a node or node graph output.
/// </summary>
internal abstract class MaterialXVector2 : IMaterialXValue
{
    public const string TYPE = "vector2";

    public string Type => TYPE;

    public abstract void WriteValue(XmlWriter writer);
}
