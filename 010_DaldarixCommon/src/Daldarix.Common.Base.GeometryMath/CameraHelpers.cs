/*
 * Builds a Frustum from a camera data model plus the aspect ratio and near and far planes the
 * caller supplies; the camera contributes only its transform and field of view, copied unchanged.
 */
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.Base.GeometryMath
{
    /// <summary>
    /// Geometry of cameras.
    /// </summary>
    public static class CameraHelpers
    {
        public static Frustum GenerateFrustum(ICameraDataModel camera, float aspectRatio, float nearPlane, float farPlane)
        {
            return new Frustum
            {
                CameraMatrix = camera.Transform,
                PerspectiveVFov = camera.FieldOfView,
                AspectRatio = aspectRatio,
                NearPlane = nearPlane,
                FarPlane = farPlane
            };
        }
    }
}
