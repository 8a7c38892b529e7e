/*
 * Collects static float math helpers and extension methods: conversions from Float3, Matrix34,
 * Matrix44 and Int2 into System.Numerics types, basis extraction from matrices, rotation between
 * two directions, a colour-temperature-to-RGB curve, transformed triangle-mesh area, and camera
 * field-of-view and stereo-shift formulas. The methods keep no state. They link only where one
 * calls another: the basis accessors go through GetBasis, GetRotationFromTwoVectors falls back to
 * FindAnyOrthogonalVector, CalculateArea uses ToSystemNumericsVector3, and the horizontal field of
 * view chains the vertical one. Epsilon is the shared tolerance for near-zero checks and
 * comparisons.
 */
using System;
using Daldarix.Common.Base.Types;
using System.Numerics;
using System.Linq;
using System.Collections.Generic;
using LANLETRA.ProRender.Adapter.Viz;
using Daldarix.Common.Interfaces.Raytrace.Data;
using System.Threading.Tasks;
namespace LANLETRA.ProRender.Common
{
    static class MathExtensions
    {
        public const float DisableFStop = float.MaxValue;
        public const float HalfOfPI = (float)(Math.PI*0.5f);
        public const float PI = (float)(Math.PI);
        public const float TwoPI = (float)(2 * Math.PI);

        /// <summary>
        /// Used as an absolute difference tolerance and, in the vector methods, as a bound on
        /// squared length, so a vector counts as zero when its length is below 0.01.
        /// </summary>
        public const float Epsilon =0.0001f;

        /// <summary>
        /// Divides focal length by 2π times the aperture radius; float division does not throw, so
        /// a zero radius with a positive focal length yields positive infinity.
        /// </summary>
        public static float CalculateFStop(float focalLength, float apertureRadius)
        {
           return (focalLength / (MathExtensions.TwoPI * apertureRadius));
        }

        /// <summary>
        /// Unclamped: t outside 0..1 extrapolates; for a=2, b=6, t=0.25 the result is
        /// 0.75*2+0.25*6=3.
        /// </summary>
        public static float Lerp(float a, float b, float t)
        {
            return (1.0f - t) * a + t * b;
        }

        /// <summary>
        /// Strict comparison, so a difference exactly equal to error counts as unequal.
        /// </summary>
        public static bool AreEqual(float val1, float val2, float error=Epsilon)
        {
            return Math.Abs(val1 - val2) < error;
        }

        public static Vector3 ToSystemNumericsVector3(this Float3 @this) => new Vector3(@this.X, @this.Y, @this.Z);
        public static IEnumerable<float> ToEnumerable(this Vector3 @this)
        {
            yield return @this.X;
            yield return @this.Y;
            yield return @this.Z;
            yield break;
        }
            
        public static IEnumerable<float> ToEnumerable(this Vector2 @this)
        {
            yield return @this.X;
            yield return @this.Y;
            yield break;
        }

        /// <summary>
        /// Row-major order: M11..M14 first, then each following row.
        /// </summary>
        public static float[] ToFloatArray(this Matrix4x4 m)
        {
            return new float[]{
                m.M11,m.M12,m.M13,m.M14,
                m.M21,m.M22,m.M23,m.M24,
                m.M31,m.M32,m.M33,m.M34,
                m.M41,m.M42,m.M43,m.M44
            };
        }

        public static Vector3 XBasis(this Matrix4x4 @this)
        {
            Vector3 x, y, z, translation;
            GetBasis(@this, out x, out y, out z, out translation);
            return x;
        }

        /// <summary>
        /// The out arguments are swapped so the local x receives GetBasis's y output, the second
        /// column.
        /// </summary>
        public static Vector3 YBasis(this Matrix4x4 @this)
        {
            Vector3 x, y, z, translation;
            GetBasis(@this, out y, out x, out z, out translation);
            return x;
        }

        /// <summary>
        /// Same swap as YBasis: x receives GetBasis's z output, the third column.
        /// </summary>
        public static Vector3 ZBasis(this Matrix4x4 @this)
        {
            Vector3 x, y, z, translation;
            GetBasis(@this, out y, out z, out x, out translation);
            return x;
        }

        /// <summary>
        /// Axes are read from columns of the upper 3x3 block, while translation comes from the
        /// fourth row, M41..M43.
        /// </summary>
        public static void GetBasis(this Matrix4x4 @this, out Vector3 x, out Vector3 y, out Vector3 z, out Vector3 translation)
        {
            translation = new Vector3(@this.M41, @this.M42, @this.M43);
            x = new Vector3(@this.M11, @this.M21, @this.M31);
            y = new Vector3(@this.M12, @this.M22, @this.M32);
            z = new Vector3(@this.M13, @this.M23, @this.M33);
        }

        /// <summary>
        /// Maps NextDouble's [0,1) range linearly onto [min,max).
        /// </summary>
        static double NextDouble(this Random @this, double min, double max) => @this.NextDouble() * (max - min) + min;
        static float NextFloat(this Random @this, float min, float max) => (float)NextDouble(@this, min, max);

        /// <summary>
        /// Any cross product with this vector is perpendicular to it, so the loop only retries
        /// until the random partner is neither near zero nor nearly parallel.
        /// </summary>
        public static Vector3 FindAnyOrthogonalVector(this Vector3 @this)
        {
            if (@this.LengthSquared() < MathExtensions.Epsilon)
            {
                 throw new Exception("Orgin has no orthogonal vectors");
            }
           
            // A new Random per call, so repeated calls with the same input can return different
            // directions.
            var random = new Random();
            Vector3 cross;
            do{
                cross = Vector3.Cross( @this, new Vector3(
                    random.NextFloat(-1.0f,1.0f), 
                    random.NextFloat(-1.0f,1.0f), 
                    random.NextFloat(-1.0f,1.0f)));
            } while( cross.LengthSquared() < MathExtensions.Epsilon);
     
            return Vector3.Normalize(cross);
        }

        /// <summary>
        /// For u=(1,0,0), v=(0,1,0) the dot is 0, the axis is (0,0,1) and the angle is acos(0)=π/2.
        /// </summary>
        public static Matrix4x4 GetRotationFromTwoVectors(Vector3 u, Vector3 v)
        {
            if (u.LengthSquared() < Epsilon)
            {
                throw new Exception("U vector cannot be equal (0, 0, 0)");
            }
            if (v.LengthSquared() < Epsilon)
            {
                throw new Exception("V vector cannot be equal (0, 0, 0)");
            }

            // Normalizing makes the dot product the cosine of the angle, which keeps it inside
            // Acos's -1..1 domain.
            u = Vector3.Normalize(u);
            v = Vector3.Normalize(v);

            Vector3 crossProduct;
            float angle;
            var dotProduct = Vector3.Dot(u, v);
            // Nearly parallel vectors need no rotation, and their cross product would be too short
            // to use as an axis.
            if (dotProduct > 0.9999f)
            {
                return Matrix4x4.Identity;
            }
            else if (dotProduct < -0.9999f)
            {
                // Opposite vectors have a near-zero cross product, so any perpendicular axis is
                // used with a half-turn.
                crossProduct = u.FindAnyOrthogonalVector();
                angle = PI;
            }
            else
            {
                crossProduct = Vector3.Normalize(Vector3.Cross(u, v));
                angle = (float)Math.Acos(dotProduct);
            }

            return Matrix4x4.CreateFromAxisAngle(crossProduct, angle);
        }

        /// <summary>
        /// A, B, C, D fill the first three columns of the four rows, and the last column is fixed
        /// at (0,0,0,1), giving an affine matrix with D as translation.
        /// </summary>
        public static Matrix4x4 ToSystemNumericsMatrix4x4(this Matrix44 @this) => new Matrix4x4(
            @this.A.X, @this.A.Y, @this.A.Z, 0.0f,
            @this.B.X, @this.B.Y, @this.B.Z, 0.0f,
            @this.C.X, @this.C.Y, @this.C.Z, 0.0f,
            @this.D.X, @this.D.Y, @this.D.Z, 1.0f);

        public static Matrix4x4 ToSystemNumericsMatrix4x4(this Matrix34 @this) => new Matrix4x4(
            @this.A.X, @this.A.Y, @this.A.Z, 0.0f,
            @this.B.X, @this.B.Y, @this.B.Z, 0.0f,
            @this.C.X, @this.C.Y, @this.C.Z, 0.0f,
            @this.D.X, @this.D.Y, @this.D.Z, 1.0f);

        public static bool IsNanOrInfinity(this float @this) => float.IsInfinity(@this) || float.IsNaN(@this);
        public static bool IsNanOrInfinity(this Color3F @this) => @this.R.IsNanOrInfinity() || @this.G.IsNanOrInfinity() || @this.B.IsNanOrInfinity();

        /// <summary>
        /// The temperature is clamped to 100..40000, then each channel comes from a piecewise fit
        /// and is clamped to 0..1.
        /// </summary>
        public static Color3F FromKelvin(float k)
        {
            if (k < 100.0f)
            {
                k = 100.0f;
            }
            if (k > 40000.0f)
            {
                k = 40000.0f;
            }

            // From here k is in hundreds, so 66 means 6600 and 19 means 1900.
            k = k * 0.01f;
            float r, g, b;

            // At 2000 (k=20): red is 1, green is (99.4708*ln 20-161.11957)/255 ≈ 136.87/255 ≈
            // 0.537, and blue is (138.517731*ln 10-305.04479)/255 ≈ 13.90/255 ≈ 0.055.
            if (k <= 66)
            {
                r = 1.0f;
            }
            else
            {
                float f = k - 60.0f;
                f = 329.69873f * (float)(Math.Pow(f, -0.13320475816726685));
                r = f * 1.0f / 255.0f;
                if (r<0.0)
                {
                    r = 0.0f;
                }

                if (r>1.0)
                {
                    r = 1.0f;
                }
            }

            if (k <= 66)
            {
                float f = k;
                f = (99.47080f * (float)(Math.Log(f)) - 161.11957f);
                g = f * 1.0f / 255.0f;
                if (g < 0.0)
                {
                    g = 0.0f;
                }

                if (g > 1.0)
                {
                    g = 1.0f;
                }
            }
            else
            {
                float f = k - 60.0f;
                f = 288.1221574f * (float)(Math.Pow(f, -0.07551484555006027));

                g = f * 1.0f / 255.0f;

                if (g < 0.0)
                {
                    g = 0.0f;
                }
                if (g > 1.0)
                {
                    g = 1.0f;
                }
            }
      
            // At exactly 66, red and blue are both 1, because red tests <= and blue tests >=.
            if (k >= 66)
            {
                b = 1.0f;
            }
            else if (k <= 19)
            {
                b = 0.0f;
            }
            else
            {
                float f = k - 10.0f;
                f = 138.517731f * (float)(Math.Log(f)) - 305.04479f;
                b = f * 1.0f / 255.0f;
                if (b < 0.0)
                {
                    b = 0.0f;
                }

                if (b > 1.0)
                {
                    b = 1.0f;
                }
            }
    
            return new Color3F(r, g, b);
        }

        /// <summary>
        /// Vertices are transformed before measuring, so scale in transform changes the result.
        /// Each face adds half its edge cross-product length, so (0,0,0),(1,0,0),(0,1,0) adds 0.5.
        /// </summary>
        public static float CalculateArea(this VizObject<TriangleMesh> triangleMesh, Matrix4x4 transform)
        {
            var lockArea = new object();
            var area = 0.0f;

            // Each worker accumulates its own subtotal without locking; only the final merge of
            // subtotals takes the lock.
            Parallel.For(
            0,
            triangleMesh.Object.Faces.Count,
            () => 0.0f,
            (face, state, subtotal) =>
            {
                // Face components X, Y, Z are indices into Vertices.
                var v0 = triangleMesh.Object.Faces[face].X;
                var v1 = triangleMesh.Object.Faces[face].Y;
                var v2 = triangleMesh.Object.Faces[face].Z;
                var p0 = Vector3.Transform(triangleMesh.Object.Vertices[v0].ToSystemNumericsVector3(), transform);
                var p1 = Vector3.Transform(triangleMesh.Object.Vertices[v1].ToSystemNumericsVector3(), transform);
                var p2 = Vector3.Transform(triangleMesh.Object.Vertices[v2].ToSystemNumericsVector3(), transform);
                return (subtotal + 0.5f * Vector3.Cross(p1 - p0, p2 - p0).Length());    // return local subtotal
            },
            subtotal =>
            {
                lock (lockArea)
                {
                    area += subtotal;    // thread safe update of final sum
                }
            });
            // Parallel.For returns only after every subtotal is merged; empty Faces gives 0.
            return area;
        }

        /// <summary>
        /// For width 1920, separation 0.065, distance 2 and hfov π/2: 0.065*1920*0.5=62.4, divided
        /// by 2*tan(π/4)=2, gives 31.2, truncated to 31.
        /// </summary>
        public static int CalculateStereoOffAxisShift(int width, float eyeSeparation, float distanceToZeroParallax, float hfov)
        {
            // Avoids dividing by a zero distance; negative distances also return 0.
            if (distanceToZeroParallax<0.000001f)
            {
                return 0;
            }
            return (int)((eyeSeparation * width * 0.5f) / (distanceToZeroParallax * Math.Tan(hfov * 0.5f)));
        }

        /// <summary>
        /// Scales the tangent of the half angle by the aspect ratio: vfov π/2 with aspect 2 gives
        /// 2*atan(2) ≈ 2.214 radians.
        /// </summary>
        public static float GetVerticalFovToHorizontalFov(float vfov, float aspectRatio)
        {
            return 2.0f * (float)(Math.Atan(Math.Tan((0.5f * vfov))*aspectRatio));
        }

        /// <summary>
        /// Focal length must share the unit of the fixed 0.024; 0.05 gives 2*atan(0.24) ≈ 0.471
        /// radians.
        /// </summary>
        public static float GetVerticalFovFromFocalLength(float focallength)
        {
            return 2.0f * (float)Math.Atan(0.024f / (2.0f * focallength));
        }

        public static float GetHorizontalFovFromFocalLength(float focalLength, float aspectRatio)
        {
            return MathExtensions.GetVerticalFovToHorizontalFov(MathExtensions.GetVerticalFovFromFocalLength(focalLength), aspectRatio);
        }

        public static Vector2 ToVector2(this Int2 @this) => new Vector2((float)@this.X, (float)@this.Y);

        /// <summary>
        /// Binary units: 1073741824 bytes gives 1.0.
        /// </summary>
        public static double BytesToGB(this long @this) => @this / 1024.0 / 1024.0/ 1024.0;

        /// <summary>
        /// uint arithmetic; 4096 MB already equals 2^32 bytes, beyond uint's range.
        /// </summary>
        public static uint MBToBytes(this uint @this) => @this * 1024 * 1024;
        /// <summary>
        /// Strict comparison, with no default tolerance.
        /// </summary>
        public static bool NearlyEqual(this float @this,float b, float epsilon) => Math.Abs(@this - b) < epsilon;
    }
}
