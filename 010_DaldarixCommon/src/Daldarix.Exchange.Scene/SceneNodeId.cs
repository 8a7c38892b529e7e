using System;
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Scene
{
    /// <summary>
    /// Identifies a node within the file an importer has loaded; equal values name the same node.
    /// </summary>
    [DataContract]
    public struct SceneNodeId : IEquatable<SceneNodeId>
    {
        [DataMember]
        private string _value;

        public SceneNodeId(string value)
        {
            _value = value;
        }

        public bool Equals(SceneNodeId other)
        {
            return string.Equals(_value, other._value, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is SceneNodeId && Equals((SceneNodeId)obj);
        }

        public override int GetHashCode()
        {
            return _value != null ? _value.GetHashCode() : 0;
        }

        public override string ToString()
        {
            return _value;
        }
    }
}
