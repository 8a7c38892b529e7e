/*
 * Holds three mutable integers with value equality and a hash built from the components; X, Y and
 * Z wrap the fields x, y and z.
 */
using System;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// Three integers: the vertex indices of a triangle.
    /// </summary>
    [Serializable]
    public struct Int3 : IEquatable<Int3>
    {
        public int x;
        public int y;
        public int z;

        public Int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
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

        public int Z
        {
            get { return z; }
            set { z = value; }
        }

        public static bool operator ==(Int3 left, Int3 right)
        {
            // Order matters: (0, 1, 2) and (1, 2, 0) are different values even if they name the
            // same triangle.
            return left.x == right.x && left.y == right.y && left.z == right.z;
        }

        public static bool operator !=(Int3 left, Int3 right)
        {
            return !(left == right);
        }

        public bool Equals(Int3 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Int3 && this == (Int3)obj;
        }

        public override int GetHashCode()
        {
            // Uses the raw integers: (1, 2, 3) gives ((397 ^ 2) * 397) ^ 3 = (399 * 397) ^ 3 =
            // 158403 ^ 3 = 158400. Large components overflow and wrap in an unchecked context.
            return ((x * 397) ^ y) * 397 ^ z;
        }
    }
}
