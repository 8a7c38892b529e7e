using System;
using System.Globalization;
using System.Xml;

namespace LANLETRA.ProRender.MaterialX.Values
{
    /// <summary>
    /// boolean representation
    /// </summary>
    internal class MaterialXBoolean : IMaterialXValue
    {
        /// <summary>
        /// Boolean type name
        /// </summary>
        public const string TYPE = "boolean";

        private readonly bool _value;

        /// <summary>
        /// Boolean type
        /// </summary>
        public string Type => TYPE;

        public MaterialXBoolean(bool value)
        {
            _value = value;
        }

        public void WriteValue(XmlWriter writer)
        {
            // Writes only the value attribute; the element and its type attribute are written by
            // whoever holds this value.
            writer.WriteAttributeString("value", ToString(_value));
        }

        /// <summary>
        /// Converts boolean to string.
        /// </summary>
        /// <param name="value">Input boolean.</param>
        /// <returns>Boolean text representation.</returns>
        public static string ToString(bool value)
        {
            // bool.ToString yields "True" or "False"; lowering gives "true" or "false", the
            // spelling written into the XML value attribute.
            return value.ToString(CultureInfo.InvariantCulture).ToLower();
        }
    }
}
