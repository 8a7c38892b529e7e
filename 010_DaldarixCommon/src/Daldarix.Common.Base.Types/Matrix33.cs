using System;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// A 3x3 matrix of rows A, B, C used on row vectors (v' = v * M); as a 2D texture transform
    /// (u, v, 1) * M, A and B are the u and v axes and C the offset.
    /// </summary>
    [Serializable]
    public struct Matrix33 : IEquatable<Matrix33>
    {
        public Float3 a;
        public Float3 b;
        public Float3 c;

        public Matrix33(Float3 a, Float3 b, Float3 c)
        {
            this.a = a;
            this.b = b;
            this.c = c;
        }

        public Float3 A
        {
            get { return a; }
            set { a = value; }
        }

        public Float3 B
        {
            get { return b; }
            set { b = value; }
        }

        public Float3 C
        {
            get { return c; }
            set { c = value; }
        }

        public static Matrix33 Identity
        {
            get { return new Matrix33(Float3.XAxis, Float3.YAxis, Float3.ZAxis); }
        }

        public Matrix33 Transpose()
        {
            return new Matrix33(new Float3(a.x, b.x, c.x), new Float3(a.y, b.y, c.y), new Float3(a.z, b.z, c.z));
        }

        /// <summary>
        /// The product: transforming by the result is transforming by <paramref name="left"/>, then by <paramref name="right"/>.
        /// </summary>
        public static Matrix33 operator *(Matrix33 left, Matrix33 right)
        {
            return new Matrix33(MultiplyRow(left.a, right), MultiplyRow(left.b, right), MultiplyRow(left.c, right));
        }

        private static Float3 MultiplyRow(Float3 row, Matrix33 m)
        {
            return m.a * row.x + m.b * row.y + m.c * row.z;
        }

        public static bool operator ==(Matrix33 left, Matrix33 right)
        {
            return left.a == right.a && left.b == right.b && left.c == right.c;
        }

        public static bool operator !=(Matrix33 left, Matrix33 right)
        {
            return !(left == right);
        }

        public bool Equals(Matrix33 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Matrix33 && this == (Matrix33)obj;
        }

        public override int GetHashCode()
        {
            return ((a.GetHashCode() * 397) ^ b.GetHashCode()) * 397 ^ c.GetHashCode();
        }
    }
}
