/*
 * Holds four mutable floats with exact value equality and a matching hash. Matrix44 keeps its rows
 * as these and multiplies them component by component.
 */
using System;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// Four floats: a homogeneous point or a row of a 4x4 matrix.
    /// </summary>
    [Serializable]
    public struct Float4 : IEquatable<Float4>
    {
        /// <summary>
        /// These fields and the X, Y, Z, W properties share storage; Matrix34.ToMatrix44 sets w to
        /// 0 in the three axis rows and 1 in the translation row.
        /// </summary>
        public float x;
        public float y;
        public float z;
        public float w;

        public Float4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public float X
        {
            get { return x; }
            set { x = value; }
        }

        public float Y
        {
            get { return y; }
            set { y = value; }
        }

        public float Z
        {
            get { return z; }
            set { z = value; }
        }

        public float W
        {
            get { return w; }
            set { w = value; }
        }

        public static bool operator ==(Float4 left, Float4 right)
        {
            // All four components must match exactly.
            return left.x == right.x && left.y == right.y && left.z == right.z && left.w == right.w;
        }

        public static bool operator !=(Float4 left, Float4 right)
        {
            return !(left == right);
        }

        public bool Equals(Float4 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            // Null or a boxed value of any other type gives false.
            return obj is Float4 && this == (Float4)obj;
        }

        public override int GetHashCode()
        {
            // Folds the four component hashes with multiply-by-397 and XOR, in x, y, z, w order.
            return (((x.GetHashCode() * 397) ^ y.GetHashCode()) * 397 ^ z.GetHashCode()) * 397 ^ w.GetHashCode();
        }
    }
}
