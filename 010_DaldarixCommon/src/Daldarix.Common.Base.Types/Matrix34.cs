using System;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// An affine transform used on row vectors: p' = p.x * A + p.y * B + p.z * C + D. A, B, C are
    /// the local X, Y, Z axes in the parent space and D the origin (a camera looks along -C with B up).
    /// </summary>
    [Serializable]
    public struct Matrix34 : IEquatable<Matrix34>
    {
        public Float3 a;
        public Float3 b;
        public Float3 c;
        public Float3 d;

        public Matrix34(Float3 a, Float3 b, Float3 c, Float3 d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }

        public Matrix34(Matrix34 other)
            : this(other.a, other.b, other.c, other.d)
        {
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

        public Float3 D
        {
            get { return d; }
            set { d = value; }
        }

        public static Matrix34 Identity
        {
            get { return new Matrix34(Float3.XAxis, Float3.YAxis, Float3.ZAxis, Float3.Origin); }
        }

        public static Matrix34 Translation(Float3 offset)
        {
            return new Matrix34(Float3.XAxis, Float3.YAxis, Float3.ZAxis, offset);
        }

        /// <summary>
        /// A rotation by <paramref name="angle"/> radians about X (Y turns towards Z).
        /// </summary>
        public static Matrix34 BuildRotationMatrixX(float angle)
        {
            float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
            return new Matrix34(Float3.XAxis, new Float3(0f, cos, sin), new Float3(0f, -sin, cos), Float3.Origin);
        }

        /// <summary>
        /// A rotation by <paramref name="angle"/> radians about Y (Z turns towards X).
        /// </summary>
        public static Matrix34 BuildRotationMatrixY(float angle)
        {
            float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
            return new Matrix34(new Float3(cos, 0f, -sin), Float3.YAxis, new Float3(sin, 0f, cos), Float3.Origin);
        }

        /// <summary>
        /// A rotation by <paramref name="angle"/> radians about Z (X turns towards Y).
        /// </summary>
        public static Matrix34 BuildRotationMatrixZ(float angle)
        {
            float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
            return new Matrix34(new Float3(cos, sin, 0f), new Float3(-sin, cos, 0f), Float3.ZAxis, Float3.Origin);
        }

        /// <summary>
        /// A rotation by <paramref name="angle"/> radians about the unit <paramref name="axis"/> through the origin.
        /// </summary>
        public static Matrix34 BuildRotationMatrix(Float3 axis, float angle)
        {
            axis.Normalize();
            float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle), t = 1f - cos;
            float x = axis.x, y = axis.y, z = axis.z;
            return new Matrix34(
                new Float3(t * x * x + cos, t * x * y + sin * z, t * x * z - sin * y),
                new Float3(t * x * y - sin * z, t * y * y + cos, t * y * z + sin * x),
                new Float3(t * x * z + sin * y, t * y * z - sin * x, t * z * z + cos),
                Float3.Origin);
        }

        /// <summary>
        /// The camera transform at <paramref name="eye"/> looking at <paramref name="at"/>: C points
        /// back from the target, B is as close to <paramref name="up"/> as the view allows.
        /// </summary>
        public static Matrix34 LookAt(Float3 eye, Float3 at, Float3 up)
        {
            var back = Float3.Normalize(eye - at);
            var right = Float3.Normalize(Float3.Cross(up, back));
            var newUp = Float3.Cross(back, right);
            return new Matrix34(right, newUp, back, eye);
        }

        /// <summary>
        /// A camera orbiting <paramref name="target"/> at <paramref name="distance"/>, looking at it:
        /// turned by <paramref name="twist"/> about its view axis, raised by <paramref name="elevation"/>
        /// and swung by <paramref name="azimuth"/> about the Y axis (radians; all 0 looks along -Z).
        /// </summary>
        public static Matrix34 PolarCamera(Float3 target, float distance, float twist, float elevation, float azimuth)
        {
            return BuildRotationMatrixZ(twist)
                .Multiply(Translation(new Float3(0f, 0f, distance)))
                .Multiply(BuildRotationMatrixX(-elevation))
                .Multiply(BuildRotationMatrixY(azimuth))
                .Multiply(Translation(target));
        }

        /// <summary>
        /// Splits an affine transform into the lengths of its axes, its origin and the rotation
        /// angles (radians) about X, then Y, then Z that <see cref="BuildRotationMatrixX"/> and its
        /// siblings compose in that order.
        /// </summary>
        public static void Decompose(Matrix34 matrix, out Float3 scale, out Float3 translation, out Float3 rotation)
        {
            translation = matrix.d;
            scale = new Float3(matrix.a.Length(), matrix.b.Length(), matrix.c.Length());
            if (matrix.Determinant() < 0f)
            {
                scale.x = -scale.x;
            }

            var ax = scale.x != 0f ? matrix.a * (1f / scale.x) : Float3.XAxis;
            var by = scale.y != 0f ? matrix.b * (1f / scale.y) : Float3.YAxis;
            var cz = scale.z != 0f ? matrix.c * (1f / scale.z) : Float3.ZAxis;
            var sinY = -ax.z;
            if (sinY > 1f) sinY = 1f;
            if (sinY < -1f) sinY = -1f;
            var y = (float)Math.Asin(sinY);
            float x, z;
            if (Math.Abs(sinY) < 0.99999f)
            {
                x = (float)Math.Atan2(by.z, cz.z);
                z = (float)Math.Atan2(ax.y, ax.x);
            }
            else
            {
                // Gimbal lock: the Z turn folds into the X turn.
                x = (float)Math.Atan2(-cz.y, by.y);
                z = 0f;
            }

            rotation = new Float3(x, y, z);
        }

        public static Matrix34 Multiply(Matrix34 left, Matrix34 right)
        {
            return new Matrix34(
                right.TransformVector(left.a),
                right.TransformVector(left.b),
                right.TransformVector(left.c),
                right.Transform(left.d));
        }

        /// <summary>
        /// This transform followed by <paramref name="other"/>.
        /// </summary>
        public Matrix34 Multiply(Matrix34 other)
        {
            return Multiply(this, other);
        }

        public static Matrix34 operator *(Matrix34 left, Matrix34 right)
        {
            return Multiply(left, right);
        }

        /// <summary>
        /// The point <paramref name="p"/> in the parent space.
        /// </summary>
        public Float3 Transform(Float3 p)
        {
            return TransformVector(p) + d;
        }

        /// <summary>
        /// The direction <paramref name="v"/> in the parent space (no translation).
        /// </summary>
        public Float3 TransformVector(Float3 v)
        {
            return a * v.x + b * v.y + c * v.z;
        }

        public float Determinant()
        {
            return Float3.Dot(a, Float3.Cross(b, c));
        }

        /// <summary>
        /// The inverse transform; a singular matrix gives the zero matrix.
        /// </summary>
        public Matrix34 Invert()
        {
            var det = Determinant();
            if (det == 0f)
            {
                return default(Matrix34);
            }

            var inv = 1f / det;
            // The columns of the inverse are the cross products of the rows.
            var col0 = Float3.Cross(b, c) * inv;
            var col1 = Float3.Cross(c, a) * inv;
            var col2 = Float3.Cross(a, b) * inv;
            var result = new Matrix34(
                new Float3(col0.x, col1.x, col2.x),
                new Float3(col0.y, col1.y, col2.y),
                new Float3(col0.z, col1.z, col2.z),
                Float3.Origin);
            result.d = -result.TransformVector(d);
            return result;
        }

        /// <summary>
        /// Scales A, B and C to unit length in place; D stays.
        /// </summary>
        public void Normalize()
        {
            a.Normalize();
            b.Normalize();
            c.Normalize();
        }

        /// <summary>
        /// The same transform with C reversed, so whatever faces along C faces the other way.
        /// </summary>
        public Matrix34 FlipOrientationC()
        {
            return new Matrix34(a, b, -c, d);
        }

        /// <summary>
        /// The orientation turned half a turn about its own X axis (B and C reversed); D stays.
        /// </summary>
        public Matrix34 RotateOrientation180AboutX()
        {
            return new Matrix34(a, -b, -c, d);
        }

        /// <summary>
        /// The orientation (A, B, C) turned by <paramref name="angle"/> radians about the parent-space
        /// <paramref name="axis"/>; D stays.
        /// </summary>
        public Matrix34 RotateOrientation(Float3 axis, float angle)
        {
            var rotation = BuildRotationMatrix(axis, angle);
            return new Matrix34(rotation.TransformVector(a), rotation.TransformVector(b), rotation.TransformVector(c), d);
        }

        public bool IsZero()
        {
            return a == Float3.Origin && b == Float3.Origin && c == Float3.Origin && d == Float3.Origin;
        }

        public Matrix44 ToMatrix44()
        {
            return new Matrix44(
                new Float4(a.x, a.y, a.z, 0f),
                new Float4(b.x, b.y, b.z, 0f),
                new Float4(c.x, c.y, c.z, 0f),
                new Float4(d.x, d.y, d.z, 1f));
        }

        public static bool operator ==(Matrix34 left, Matrix34 right)
        {
            return left.a == right.a && left.b == right.b && left.c == right.c && left.d == right.d;
        }

        public static bool operator !=(Matrix34 left, Matrix34 right)
        {
            return !(left == right);
        }

        public bool Equals(Matrix34 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Matrix34 && this == (Matrix34)obj;
        }

        public override int GetHashCode()
        {
            return (((a.GetHashCode() * 397) ^ b.GetHashCode()) * 397 ^ c.GetHashCode()) * 397 ^ d.GetHashCode();
        }
    }
}
