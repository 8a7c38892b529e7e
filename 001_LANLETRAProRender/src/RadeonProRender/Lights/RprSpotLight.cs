/*
 * A native spot light whose cone angles are set in radians and read back from the native light
 * rather than from a cached copy.
 */
using System.Numerics;
using System.Runtime.InteropServices;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.Lights
{
    internal class RprSpotLight : RprLight
    {
        public RprSpotLight(RprContext context)
        {
            ContextCreateSpotLight(context.Ptr, out _ptr);
        }

        /// <summary>
        /// Inner and outer cone angles in radians; the light fades between them.
        /// </summary>
        public void SetConeShape(float innerAngle, float outerAngle)
        {
            SpotLightSetConeShape(Ptr, innerAngle, outerAngle);
        }

        public void GetConeShape(out float innerAngle, out float outerAngle)
        {
            // SPOT_CONE_SHAPE returns two floats, read as a Vector2 with X as the inner angle and
            // Y as the outer angle.
            var cone = GetInfo(LightInfo.SPOT_CONE_SHAPE, (data, _) => Marshal.PtrToStructure<Vector2>(data));
            innerAngle = cone.X;
            outerAngle = cone.Y;
        }
    }
}
