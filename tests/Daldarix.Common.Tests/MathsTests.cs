/*
 * Unit tests of the shared maths types: affine 3x4 matrices, 4x4 and 3x3 matrices, colour
 * conversions and the half-float encoding. Most matrix checks start from SomeTransform, a fixed
 * chain of scale, rotations and translation whose parts Decompose must give back. They compare
 * results with the Near helpers, which allow a distance of Tolerance per vector or matrix row.
 * Each test builds its own values, so the tests share no state and need no order.
 */
using System;
using Daldarix.Common.Base.Types;
using Xunit;

namespace Daldarix.Common.Tests
{
    public class MathsTests
    {
        /// <summary>
        /// Bound on the Euclidean distance between two vectors for Near to count them equal; the
        /// colour round trip uses it for the summed channel error instead.
        /// </summary>
        private const float Tolerance = 1e-4f;

        private static void Near(Float3 expected, Float3 actual)
        {
            Assert.True(Float3.Distance(expected, actual) < Tolerance, $"expected {expected}, got {actual}");
        }

        /// <summary>
        /// Two matrices match when each of the four rows (the axes A, B, C and the translation D)
        /// is within Tolerance of its counterpart.
        /// </summary>
        private static void Near(Matrix34 expected, Matrix34 actual)
        {
            Near(expected.A, actual.A);
            Near(expected.B, actual.B);
            Near(expected.C, actual.C);
            Near(expected.D, actual.D);
        }

        /// <summary>
        /// Scale (2, 0.5, 3), then rotations of 0.3, -0.7 and 1.1 radians about X, Y and Z, then a
        /// move to (4, -5, 6); the decomposition test expects exactly these numbers back.
        /// </summary>
        private static Matrix34 SomeTransform()
        {
            var scale = new Matrix34(Float3.XAxis * 2f, Float3.YAxis * 0.5f, Float3.ZAxis * 3f, Float3.Origin);
            return scale
                .Multiply(Matrix34.BuildRotationMatrixX(0.3f))
                .Multiply(Matrix34.BuildRotationMatrixY(-0.7f))
                .Multiply(Matrix34.BuildRotationMatrixZ(1.1f))
                .Multiply(Matrix34.Translation(new Float3(4f, -5f, 6f)));
        }

        [Fact]
        public void MultiplyAppliesTheLeftTransformFirstAndInvertUndoesIt()
        {
            var a = SomeTransform();
            var b = Matrix34.BuildRotationMatrixY(0.4f).Multiply(Matrix34.Translation(new Float3(-1f, 2f, 0.5f)));
            var p = new Float3(0.25f, -1.5f, 2f);

            // Row-vector order: a * b maps p through a first and then b, so it must equal
            // b.Transform(a.Transform(p)); the operator and the static Multiply must agree.
            Near(b.Transform(a.Transform(p)), (a * b).Transform(p));
            Near(b.Transform(a.Transform(p)), Matrix34.Multiply(a, b).Transform(p));
            Near(p, a.Invert().Transform(a.Transform(p)));
            Near(Matrix34.Identity, a * a.Invert());
            Near(Matrix34.Identity, a.Invert() * a);
            // Directions ignore the translation row.
            Near(Float3.XAxis, Matrix34.Translation(new Float3(9f, 9f, 9f)).TransformVector(Float3.XAxis));
            // A singular matrix has no inverse: the zero matrix.
            Assert.True(new Matrix34(Float3.XAxis, Float3.XAxis, Float3.ZAxis, Float3.One).Invert().IsZero());
        }

        [Fact]
        public void DecomposeGivesBackScaleTranslationAndTheXThenYThenZAngles()
        {
            // Decompose gives the rotation as X, Y and Z angles in the order SomeTransform applied
            // them, so all three vectors must match its constants.
            Matrix34.Decompose(SomeTransform(), out var scale, out var translation, out var rotation);

            Near(new Float3(2f, 0.5f, 3f), scale);
            Near(new Float3(4f, -5f, 6f), translation);
            Near(new Float3(0.3f, -0.7f, 1.1f), rotation);

            // A mirrored transform shows as a negative X scale and rebuilds to the same matrix.
            var mirrored = new Matrix34(-Float3.XAxis, Float3.YAxis, Float3.ZAxis, Float3.Origin).Multiply(Matrix34.BuildRotationMatrixZ(0.5f));
            // Mirroring makes the determinant negative; the sign must land in scale.X, and the
            // parts must rebuild the matrix in the same scale, X, Y, Z order.
            Matrix34.Decompose(mirrored, out scale, out _, out rotation);
            Assert.True(scale.X < 0f);
            var rebuilt = new Matrix34(Float3.XAxis * scale.X, Float3.YAxis * scale.Y, Float3.ZAxis * scale.Z, Float3.Origin)
                .Multiply(Matrix34.BuildRotationMatrixX(rotation.X))
                .Multiply(Matrix34.BuildRotationMatrixY(rotation.Y))
                .Multiply(Matrix34.BuildRotationMatrixZ(rotation.Z));
            Near(mirrored, rebuilt);

            // Gimbal lock (90 degrees about Y) still rebuilds the matrix.
            var locked = Matrix34.BuildRotationMatrixX(0.4f).Multiply(Matrix34.BuildRotationMatrixY((float)Math.PI / 2)).Multiply(Matrix34.BuildRotationMatrixZ(0.2f));
            // At 90 degrees about Y the X and Z rotations turn about the same axis, so the angles
            // are not unique; only the rebuilt matrix is compared, not the angles 0.4 and 0.2.
            Matrix34.Decompose(locked, out _, out _, out rotation);
            rebuilt = Matrix34.BuildRotationMatrixX(rotation.X).Multiply(Matrix34.BuildRotationMatrixY(rotation.Y)).Multiply(Matrix34.BuildRotationMatrixZ(rotation.Z));
            Near(locked, rebuilt);
        }

        [Fact]
        public void CamerasLookAlongMinusCAtTheirTarget()
        {
            var eye = new Float3(1f, 2f, 3f);
            var target = new Float3(-2f, 0f, 1f);
            // The camera's D row is the eye, its -Z axis points at the target, its Y axis keeps up
            // positive, and a determinant of 1 rules out scale and mirroring.
            var camera = Matrix34.LookAt(eye, target, Float3.YAxis);
            Near(eye, camera.Transform(Float3.Origin));
            Near(Float3.Normalize(target - eye), camera.TransformVector(Float3.NegZAxis));
            Assert.True(camera.TransformVector(Float3.YAxis).Y > 0f);
            Assert.Equal(1f, camera.Determinant(), 4);

            // The orbit camera sits at the distance, above the target when raised, and looks at it.
            var orbit = Matrix34.PolarCamera(new Float3(0f, 1f, 0f), 4f, 0.1f, 0.3f, (float)Math.PI);
            // Row D is the camera position, so its distance from the target must equal the
            // distance argument 4.
            Assert.Equal(4f, Float3.Distance(orbit.D, new Float3(0f, 1f, 0f)), 4);
            Assert.True(orbit.D.Y > 1f);
            Near(Float3.Normalize(new Float3(0f, 1f, 0f) - orbit.D), orbit.TransformVector(Float3.NegZAxis));
        }

        [Fact]
        public void OrientationHelpersKeepThePosition()
        {
            var m = SomeTransform();
            // A quarter turn about Y changes only the axes: D stays, and the new A is m's X axis
            // carried through m and then the same rotation.
            var turned = m.RotateOrientation(Float3.YAxis, (float)Math.PI / 2);
            Near(m.D, turned.D);
            Near(m.Multiply(Matrix34.BuildRotationMatrixY((float)Math.PI / 2)).TransformVector(Float3.XAxis), turned.A);
            Near(-m.C, m.FlipOrientationC().C);
            var halfTurn = m.RotateOrientation180AboutX();
            Near(m.A, halfTurn.A);
            Near(-m.B, halfTurn.B);

            // Normalize brings the axes to unit length (A was 2 long and C 3 long) while the
            // translation stays at (4, -5, 6).
            m.Normalize();
            Assert.Equal(1f, m.A.Length(), 4);
            Assert.Equal(1f, m.C.Length(), 4);
            Near(new Float3(4f, -5f, 6f), m.D);
        }

        [Fact]
        public void FourByFourMatricesAgreeWithTheAffineOnesAndProject()
        {
            var a = SomeTransform();
            var b = Matrix34.BuildRotationMatrixX(0.9f);
            Near(a * b, Matrix44.ToMatrix34(a.ToMatrix44() * b.ToMatrix44()));

            // The projection puts the far plane at depth 1 and the top of the field of view at y = 1.
            var projection = Matrix44.PerspectiveFov((float)Math.PI / 2, 2f, 0.1f, 100f);
            // A point is the first row of a 4x4 matrix times the projection; with a 90 degree
            // field of view, tan 45 = 1, so (0, 5, -5) lies on the top edge and y / w is 1.
            var row = new Matrix44(new Float4(0f, 5f, -5f, 1f), default(Float4), default(Float4), default(Float4)) * projection;
            Assert.Equal(1f, row.A.Y / row.A.W, 4);
            row = new Matrix44(new Float4(0f, 0f, -100f, 1f), default(Float4), default(Float4), default(Float4)) * projection;
            Assert.Equal(1f, row.A.Z / row.A.W, 4);

            var m = new Matrix33(new Float3(1f, 2f, 3f), new Float3(4f, 5f, 6f), new Float3(7f, 8f, 10f));
            var n = new Matrix33(new Float3(0f, 1f, 0f), new Float3(-1f, 0f, 2f), new Float3(3f, 0f, 1f));
            Assert.Equal((m * n).Transpose(), n.Transpose() * m.Transpose());
        }

        [Fact]
        public void HsvConversionRoundTripsAndGammaIsRemoved()
        {
            new Color3F(1f, 0f, 0f).GetHSV(out var h, out var s, out var v);
            Assert.Equal((0f, 1f, 1f), (h, s, v));
            // Blue is the largest channel and red the smallest, so hue = 60 x (4 + (R - G) / (max
            // - min)) = 60 x (4 - 0.5) = 210 degrees.
            new Color3F(0f, 0.5f, 1f).GetHSV(out h, out s, out v);
            Assert.Equal(210f, h, 3);
            new Color3F(0.4f).GetHSV(out h, out s, out v);
            Assert.Equal((0f, 0f, 0.4f), (h, s, v));

            foreach (var color in new[] { new Color3F(0.2f, 0.7f, 0.1f), new Color3F(0.9f, 0.3f, 0.6f), new Color3F(0.1f, 0.2f, 0.8f), new Color3F(0.5f) })
            {
                color.GetHSV(out h, out s, out v);
                var back = Color3F.FromHSV(h, s, v);
                Assert.True(Math.Abs(back.R - color.R) + Math.Abs(back.G - color.G) + Math.Abs(back.B - color.B) < Tolerance, color.ToString());
            }

            // InvGamma raises each channel to the power 2.2, so 0.5 becomes about 0.218.
            Assert.Equal((float)Math.Pow(0.5, 2.2), new Color3F(0.5f).InvGamma().G, 5);
            // A negative channel comes out as 0, and alpha 0.3 passes through without the power.
            var rgba = new Color4F(0.5f, 0f, -1f, 0.3f).InvGamma();
            Assert.Equal((0f, 0f, 0.3f), (rgba.G, rgba.B, rgba.A));
            // A quarter of the way: (0, 0, 0.5) + 0.25 x (1, 2, 1) = (0.25, 0.5, 0.75).
            Assert.Equal(new Color3F(0.25f, 0.5f, 0.75f), Color3F.Lerp(new Color3F(0f, 0f, 0.5f), new Color3F(1f, 2f, 1.5f), 0.25f));
            Assert.Equal((byte)128, Colors.FloatToByte(0.5f));
            Assert.Equal(((byte)0, (byte)255), (Colors.FloatToByte(-1f), Colors.FloatToByte(7f)));
        }

        [Fact]
        public void HalfFloatsRoundToNearestEvenAndSaturateToInfinity()
        {
            // Encodes a float and joins the two bytes, low byte first, into the 16-bit pattern.
            ushort Half(float value)
            {
                var bytes = BitConverterHalf.GetBytes(value);
                return (ushort)(bytes[0] | (bytes[1] << 8));
            }

            Assert.Equal(0x3C00, Half(1f));
            Assert.Equal(0xC000, Half(-2f));
            // 65504 is the largest finite half (0x7BFF); 70000 lies beyond it and saturates to
            // infinity, 0x7C00.
            Assert.Equal(0x7BFF, Half(65504f));
            Assert.Equal(0x7C00, Half(70000f));
            Assert.Equal(0xFC00, Half(float.NegativeInfinity));
            // 2^-24 is the smallest subnormal half, 0x0001; 2^-26 is a quarter of it and rounds to
            // zero.
            Assert.Equal(0x0001, Half((float)Math.Pow(2, -24)));
            Assert.Equal(0x0000, Half((float)Math.Pow(2, -26)));
            // 1 + 2^-11 lies halfway between 0x3C00 and 0x3C01 and goes to the even 0x3C00; 1 + 3
            // x 2^-11 lies halfway between 0x3C01 and 0x3C02 and goes to the even 0x3C02.
            Assert.Equal(0x3C00, Half(1f + (float)Math.Pow(2, -11)));
            Assert.Equal(0x3C02, Half(1f + 3 * (float)Math.Pow(2, -11)));
            Assert.True((Half(float.NaN) & 0x7C00) == 0x7C00 && (Half(float.NaN) & 0x3FF) != 0);

            // 0x2E66 has exponent 11 - 15 = -4 and fraction 614/1024, so it stands for 1.599609375
            // x 2^-4 = 0.0999755859375, the value the decode check expects.
            Assert.Equal(0x2E66, Half(0.1f));
            // 0x63D0 has exponent 24 - 15 = 9 and fraction 976/1024, giving 1.953125 x 512 = 1000
            // exactly; 0xC380 is -1.875 x 2 = -3.75.
            Assert.Equal(0x63D0, Half(1000f));
            Assert.Equal(0xC380, Half(-3.75f));

            // Decoding gives back the half's exact value.
            Assert.Equal(-3.75f, BitConverterHalf.ToSingle(BitConverterHalf.GetBytes(-3.75f), 0));
            Assert.Equal(0.0999755859375f, BitConverterHalf.ToSingle(BitConverterHalf.GetBytes(0.1f), 0));
            // The bytes {1, 0} form 0x0001, the smallest subnormal, and {0, 0x7C} form 0x7C00,
            // positive infinity.
            Assert.Equal((float)Math.Pow(2, -24), BitConverterHalf.ToSingle(new byte[] { 1, 0 }, 0));
            Assert.Equal(float.PositiveInfinity, BitConverterHalf.ToSingle(new byte[] { 0, 0x7C }, 0));
        }
    }
}
