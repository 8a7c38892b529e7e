using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.GeometryMath
{
    /// <summary>
    /// What a camera sees: its transform, vertical field of view (radians), aspect ratio (width
    /// over height) and depth range.
    /// </summary>
    public class Frustum
    {
        public Matrix34 CameraMatrix { get; set; }

        public float PerspectiveVFov { get; set; }

        public float AspectRatio { get; set; }

        public float NearPlane { get; set; }

        public float FarPlane { get; set; }
    }
}
