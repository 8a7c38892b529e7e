using System.Xml;

namespace LANLETRA.ProRender.MaterialX.Values;

/// <summary>
/// Any float value: a constant or a reference to a node or node graph output.
/// </summary>
internal abstract class MaterialXFloat : IMaterialXValue
{
    public const string TYPE = "float";

    public string Type => TYPE;

    public abstract void WriteValue(XmlWriter writer);
}
