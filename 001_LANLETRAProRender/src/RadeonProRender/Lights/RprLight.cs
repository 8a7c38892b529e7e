using System;
using System.Numerics;
using System.Runtime.InteropServices;
using LANLETRA.ProRender.Common;
using Daldarix.Common.Base.Types;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.Lights
{
    /// <summary>
    /// Base of the native lights; getters query the native light instead of caching values.
    /// </summary>
    internal abstract class RprLight : RprObject
    {
        /// <summary>
        /// Two-call pattern as for cameras: query the byte size, then fetch and map the data.
        /// </summary>
        protected T GetInfo<T>(LightInfo lightInfo, Func<IntPtr, long, T> map)
        {
            LightGetInfo(Ptr, lightInfo, 0, IntPtr.Zero, out var size);
            var data = Marshal.AllocHGlobal((int)size);
            try
            {
                LightGetInfo(Ptr, lightInfo, size, data, out size);
                return map(data, size);
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }

        public Color3F GetRadiantPower3f()
        {
            var power = GetInfo(LightInfo.RADIANT_POWER, (data, _) => Marshal.PtrToStructure<Vector3>(data));
            return new Color3F(power.X, power.Y, power.Z);
        }

        public void SetRadiantPower3f(Color3F radiantPower)
        {
            LightSetRadiantPower3f(Ptr, radiantPower.R, radiantPower.G, radiantPower.B);
        }

        public Matrix4x4 GetTransform()
        {
            return GetInfo(LightInfo.TRANSFORM, (data, _) => Marshal.PtrToStructure<Matrix4x4>(data));
        }

        /// <summary>
        /// Passed untransposed, in Matrix4x4's row-major field order, as for shapes and cameras.
        /// </summary>
        public void SetTransform(Matrix4x4 transform)
        {
            LightSetTransform(Ptr, false, transform.ToFloatArray());
        }
    }
}
