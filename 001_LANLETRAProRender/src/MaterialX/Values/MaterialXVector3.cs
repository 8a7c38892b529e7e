using System.Xml;

namespace LANLETRA.ProRender.MaterialX.Values;

/// <summary>
/// Any vector3 value: a constant or a reference to a node or node graph output.
/// </summary>
internal abstract class MaterialXVector3 : IMaterialXValue
{
    public const string TYPE = "vector3";

    public string Type => TYPE;

    public abstract void WriteValue(XmlWriter writer);
}
