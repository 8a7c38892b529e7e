/*
 * Describes a MaterialX value that reports its type name and writes its own content through an
 * XmlWriter.
 */
using System.Xml;

namespace LANLETRA.ProRender.MaterialX.Values
{
    internal interface IMaterialXValue
    {
        string Type { get; }

        void WriteValue(XmlWriter writer);
    }
}
