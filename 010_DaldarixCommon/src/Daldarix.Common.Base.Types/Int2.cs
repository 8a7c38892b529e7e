using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// A pair of integers: a pixel position, a size or a resolution.
    /// </summary>
    [Serializable]
    public struct Int2 : IEquatable<Int2>
    {
        [XmlIgnore]
        public int x;

        [XmlIgnore]
        public int y;

        public Int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public int X
        {
            get { return x; }
            set { x = value; }
        }

        public int Y
        {
            get { return y; }
            set { y = value; }
        }

        public static bool operator ==(Int2 left, Int2 right)
        {
            return left.x == right.x && left.y == right.y;
        }

        public static bool operator !=(Int2 left, Int2 right)
        {
            return !(left == right);
        }

        public bool Equals(Int2 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Int2 && this == (Int2)obj;
        }

        public override int GetHashCode()
        {
            return (x * 397) ^ y;
        }

        /// <summary>
        /// "X,Y" in the invariant culture; settings store a resolution in this form.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", x, y);
        }
    }
}
