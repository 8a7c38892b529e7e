using System;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// A 4x4 matrix of rows A, B, C, D used on row vectors (v' = v * M); an affine one has D as
    /// its translation and 0, 0, 0, 1 as its last column.
    /// </summary>
    [Serializable]
    public struct Matrix44 : IEquatable<Matrix44>
    {
        public Float4 a;
        public Float4 b;
        public Float4 c;
        public Float4 d;

        public Matrix44(Float4 a, Float4 b, Float4 c, Float4 d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }

        public Float4 A
        {
            get { return a; }
            set { a = value; }
        }

        public Float4 B
        {
            get { return b; }
            set { b = value; }
        }

        public Float4 C
        {
            get { return c; }
            set { c = value; }
        }

        public Float4 D
        {
            get { return d; }
            set { d = value; }
        }

        public static Matrix44 Identity
        {
            get
            {
                return new Matrix44(new Float4(1f, 0f, 0f, 0f), new Float4(0f, 1f, 0f, 0f), new Float4(0f, 0f, 1f, 0f), new Float4(0f, 0f, 0f, 1f));
            }
        }

        /// <summary>
        /// A right-handed perspective projection (the camera looks along -Z) with a vertical field
        /// of view <paramref name="fov"/> in radians; depth maps to [0, 1] between the planes.
        /// </summary>
        public static Matrix44 PerspectiveFov(float fov, float aspect, float near, float far)
        {
            var yScale = (float)(1.0 / Math.Tan(fov * 0.5));
            var xScale = yScale / aspect;
            var range = far / (near - far);
            return new Matrix44(
                new Float4(xScale, 0f, 0f, 0f),
                new Float4(0f, yScale, 0f, 0f),
                new Float4(0f, 0f, range, -1f),
                new Float4(0f, 0f, near * range, 0f));
        }

        /// <summary>
        /// The affine part of <paramref name="matrix"/> (its last column is dropped).
        /// </summary>
        public static Matrix34 ToMatrix34(Matrix44 matrix)
        {
            return new Matrix34(
                new Float3(matrix.a.x, matrix.a.y, matrix.a.z),
                new Float3(matrix.b.x, matrix.b.y, matrix.b.z),
                new Float3(matrix.c.x, matrix.c.y, matrix.c.z),
                new Float3(matrix.d.x, matrix.d.y, matrix.d.z));
        }

        public Matrix34 ToMatrix34()
        {
            return ToMatrix34(this);
        }

        /// <summary>
        /// The product: transforming by the result is transforming by <paramref name="left"/>, then by <paramref name="right"/>.
        /// </summary>
        public static Matrix44 operator *(Matrix44 left, Matrix44 right)
        {
            return new Matrix44(MultiplyRow(left.a, right), MultiplyRow(left.b, right), MultiplyRow(left.c, right), MultiplyRow(left.d, right));
        }

        private static Float4 MultiplyRow(Float4 row, Matrix44 m)
        {
            return new Float4(
                row.x * m.a.x + row.y * m.b.x + row.z * m.c.x + row.w * m.d.x,
                row.x * m.a.y + row.y * m.b.y + row.z * m.c.y + row.w * m.d.y,
                row.x * m.a.z + row.y * m.b.z + row.z * m.c.z + row.w * m.d.z,
                row.x * m.a.w + row.y * m.b.w + row.z * m.c.w + row.w * m.d.w);
        }

        public static bool operator ==(Matrix44 left, Matrix44 right)
        {
            return left.a == right.a && left.b == right.b && left.c == right.c && left.d == right.d;
        }

        public static bool operator !=(Matrix44 left, Matrix44 right)
        {
            return !(left == right);
        }

        public bool Equals(Matrix44 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Matrix44 && this == (Matrix44)obj;
        }

        public override int GetHashCode()
        {
            return (((a.GetHashCode() * 397) ^ b.GetHashCode()) * 397 ^ c.GetHashCode()) * 397 ^ d.GetHashCode();
        }
    }
}
