using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// A named value of an attribute set. Assigning an attribute always stores a new entry, so a
    /// copy of the entries tells by reference which attributes changed since it was taken.
    /// </summary>
    public class AttributeEntry
    {
        public AttributeEntry(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    /// <summary>
    /// A reference to another scene object by name.
    /// </summary>
    public class Ref
    {
        public string Reference { get; set; }
    }

    /// <summary>
    /// Scene data with free attributes: renderer options and per-object settings by key. The typed
    /// getters give the type's default for a missing key and convert numbers between types.
    /// </summary>
    public class AttributeSet
    {
        public AttributeSet()
        {
            Attributes = new Dictionary<string, AttributeEntry>();
        }

        public IDictionary<string, AttributeEntry> Attributes { get; }

        public void AssignAttribute(string name, object value)
        {
            Attributes[name] = new AttributeEntry(value);
        }

        public void AssignAttribute<T>(string name, T value)
        {
            Attributes[name] = new AttributeEntry(value);
        }

        public void DeleteAttribute(string name)
        {
            Attributes.Remove(name);
        }

        /// <summary>
        /// Removes the attribute; <typeparamref name="T"/> names the caller's type and changes nothing.
        /// </summary>
        public void DeleteAttribute<T>(string name)
        {
            DeleteAttribute(name);
        }

        public bool HasEntry(string name)
        {
            return Attributes.ContainsKey(name);
        }

        /// <summary>
        /// The entry of the attribute, or null.
        /// </summary>
        public AttributeEntry GetEntry(string name)
        {
            return Attributes.TryGetValue(name, out var entry) ? entry : null;
        }

        /// <summary>
        /// A string value, the name of a <see cref="Ref"/>, or another value as invariant text.
        /// </summary>
        public string GetString(string name)
        {
            var value = GetEntry(name)?.Value;
            switch (value)
            {
                case null:
                    return null;
                case string text:
                    return text;
                case Ref reference:
                    return reference.Reference;
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public string[] GetStringArray(string name)
        {
            var value = GetEntry(name)?.Value;
            return value as string[] ?? (value as IEnumerable<string>)?.ToArray();
        }

        public bool GetBool(string name)
        {
            var value = GetEntry(name)?.Value;
            return value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public int GetInt(string name)
        {
            var value = GetEntry(name)?.Value;
            return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public float GetFloat(string name)
        {
            return GetFloat(name, 0f);
        }

        public float GetFloat(string name, float defaultValue)
        {
            var value = GetEntry(name)?.Value;
            return value == null ? defaultValue : Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }

        public Float3 GetFloat3(string name)
        {
            var value = GetEntry(name)?.Value;
            return value is Float3 f ? f : default(Float3);
        }

        /// <summary>
        /// A colour value; an RGBA colour gives its RGB part.
        /// </summary>
        public Color3F GetColor3F(string name)
        {
            switch (GetEntry(name)?.Value)
            {
                case Color3F color:
                    return color;
                case Color4F color:
                    return color.ToColor3F();
                default:
                    return default(Color3F);
            }
        }

        /// <summary>
        /// A colour value; an RGB colour gets alpha 1.
        /// </summary>
        public Color4F GetColor4F(string name)
        {
            switch (GetEntry(name)?.Value)
            {
                case Color4F color:
                    return color;
                case Color3F color:
                    return color.ToColor4F();
                default:
                    return default(Color4F);
            }
        }

        /// <summary>
        /// A matrix value; an affine one is widened.
        /// </summary>
        public Matrix44 GetMatrix44(string name)
        {
            switch (GetEntry(name)?.Value)
            {
                case Matrix44 matrix:
                    return matrix;
                case Matrix34 matrix:
                    return matrix.ToMatrix44();
                default:
                    return default(Matrix44);
            }
        }
    }
}
