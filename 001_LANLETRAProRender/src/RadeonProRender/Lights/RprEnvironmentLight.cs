using System;
using System.Runtime.InteropServices;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.Lights
{
    /// <summary>
    /// Infinite light around the scene, emitting its image; the transform rotates the image.
    /// </summary>
    internal class RprEnvironmentLight : RprLight
    {
        public RprEnvironmentLight(RprContext context)
        {
            ContextCreateEnvironmentLight(context.Ptr, out _ptr);
        }

        /// <summary>
        /// Null removes the image.
        /// </summary>
        public void SetImage(RprImage image)
        {
            EnvironmentLightSetImage(Ptr, image?.Ptr ?? IntPtr.Zero);
        }

        public void SetIntensityScale(float intensityScale)
        {
            EnvironmentLightSetIntensityScale(Ptr, intensityScale);
        }

        public float GetIntensityScale()
        {
            return GetInfo(LightInfo.ENVIRONMENT_LIGHT_INTENSITY_SCALE, (data, _) => Marshal.PtrToStructure<float>(data));
        }
    }
}
