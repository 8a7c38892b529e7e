/*
 * Wraps a native camera: setters forward values straight to the native object, while getters share
 * one query helper that asks for a property's byte size, allocates unmanaged memory of that size,
 * lets the native side fill it, copies the bytes into a managed value and frees the memory. Every
 * call uses the handle created from the context at construction. Vectors and matrices are read by
 * copying raw bytes into System.Numerics types, so they depend on the native data being
 * consecutive floats in the same order.
 */
using System;
using System.Numerics;
using System.Runtime.InteropServices;
using LANLETRA.ProRender.Common;
using FireRender.LANLETRA.RenderEngine.Core;

namespace LANLETRA.ProRender.RadeonProRender
{
    internal class RprCamera : RprObject
    {
        public RprCamera(RprContext context)
        {
            Rpr.ContextCreateCamera(context.Ptr, out _ptr);
        }

        /// <summary>
        /// The first call passes size zero and a null buffer so the native side only reports how
        /// many bytes the property needs; the second call fills a buffer of exactly that size and
        /// writes back the size used. The map delegate gets that pointer and size and must copy out
        /// everything it needs, because the memory is freed as soon as it returns.
        /// </summary>
        private T GetInfo<T>(Rpr.CameraInfo cameraInfo, Func<IntPtr, long, T> map)
        {
            Rpr.CameraGetInfo(Ptr, cameraInfo, 0, IntPtr.Zero, out var size);
            var data = Marshal.AllocHGlobal((int) size);
            try
            {
                Rpr.CameraGetInfo(Ptr, cameraInfo, size, data, out size);
                return map.Invoke(data, size);
            }
            finally
            {
                // Runs even when the native call or the map throws, so the buffer is not leaked.
                Marshal.FreeHGlobal(data);
            }
        }

        public void SetMode(Rpr.CameraMode mode)
        {
            Rpr.CameraSetMode(Ptr, mode);
        }

        public Rpr.CameraMode GetMode()
        {
            // The mode comes back as a raw unsigned 32-bit value and is cast to the enum.
            return GetInfo(Rpr.CameraInfo.MODE, (data, _) => (Rpr.CameraMode) Marshal.PtrToStructure<uint>(data));
        }

        public void LookAt(Vector3 position, Vector3 at, Vector3 up)
        {
            // The three vectors are passed as nine floats: position, then target, then up.
            Rpr.CameraLookAt(Ptr, position.X, position.Y, position.Z, at.X, at.Y, at.Z, up.X, up.Y, up.Z);
        }

        public Vector3 GetPosition()
        {
            return GetInfo(Rpr.CameraInfo.POSITION, (data, _) => Marshal.PtrToStructure<Vector3>(data));
        }

        public Vector3 GetLookAt()
        {
            return GetInfo(Rpr.CameraInfo.LOOKAT, (data, _) => Marshal.PtrToStructure<Vector3>(data));
        }

        public Vector3 GetUp()
        {
            return GetInfo(Rpr.CameraInfo.UP, (data, _) => Marshal.PtrToStructure<Vector3>(data));
        }

        public void SetFocusDistance(float fdist)
        {
            Rpr.CameraSetFocusDistance(Ptr, fdist);
        }

        public float GetFocusDistance()
        {
            return GetInfo(Rpr.CameraInfo.FOCUS_DISTANCE, (data, _) => Marshal.PtrToStructure<float>(data));
        }

        public void SetFocalLength(float flength)
        {
            Rpr.CameraSetFocalLength(Ptr, flength);
        }

        public float GetFocalLength()
        {
            return GetInfo(Rpr.CameraInfo.FOCAL_LENGTH, (data, _) => Marshal.PtrToStructure<float>(data));
        }

        public void SetFStop(float fstop)
        {
            Rpr.CameraSetFStop(Ptr, fstop);
        }

        public float GetFStop()
        {
            return GetInfo(Rpr.CameraInfo.FSTOP, (data, _) => Marshal.PtrToStructure<float>(data));
        }

        public void SetExposure(float exposure)
        {
            Rpr.CameraSetExposure(Ptr, exposure);
        }

        public float GetExposure()
        {
            return GetInfo(Rpr.CameraInfo.EXPOSURE, (data, _) => Marshal.PtrToStructure<float>(data));
        }

        public void SetNearPlane(float near)
        {
            Rpr.CameraSetNearPlane(Ptr, near);
        }

        public float GetNearPlane()
        {
            return GetInfo(Rpr.CameraInfo.NEAR_PLANE, (data, _) => Marshal.PtrToStructure<float>(data));
        }

        public void SetFarPlane(float far)
        {
            Rpr.CameraSetFarPlane(Ptr, far);
        }

        public float GetFarPlane()
        {
            return GetInfo(Rpr.CameraInfo.FAR_PLANE, (data, _) => Marshal.PtrToStructure<float>(data));
        }

        public void SetOrthoWidth(float width)
        {
            Rpr.CameraSetOrthoWidth(Ptr, width);
        }

        public float GetOrthoWidth()
        {
            return GetInfo(Rpr.CameraInfo.ORTHO_WIDTH, (data, _) => Marshal.PtrToStructure<float>(data));
        }

        public void SetOrthoHeight(float height)
        {
            Rpr.CameraSetOrthoHeight(Ptr, height);
        }

        public float GetOrthoHeight()
        {
            return GetInfo(Rpr.CameraInfo.ORTHO_HEIGHT, (data, _) => Marshal.PtrToStructure<float>(data));
        }

        public void SetTransform(Matrix4x4 transform)
        {
            Rpr.CameraSetTransform(Ptr, false, transform.ToFloatArray());
        }

        public Matrix4x4 GetTransform()
        {
            // Copies the first 64 bytes of the reply into a Matrix4x4, sixteen floats in memory
            // order.
            return GetInfo(Rpr.CameraInfo.TRANSFORM, (data, _) => Marshal.PtrToStructure<Matrix4x4>(data));
        }

        public void SetMotionTransform(Matrix4x4 transform, uint timeIndex)
        {
            Rpr.CameraSetMotionTransform(Ptr, false, transform.ToFloatArray(), timeIndex);
        }

        public Matrix4x4[] GetMotionTransforms()
        {
            return GetInfo(Rpr.CameraInfo.MOTION_TRANSFORMS, (data, size) =>
            {
                // Sixteen 4-byte floats, so each matrix takes 64 bytes.
                var matrixSize = 16 * 4;
                // The count comes from the reported byte size: 192 bytes give three matrices, and
                // a remainder under 64 bytes is dropped by integer division.
                var result = new Matrix4x4[size / matrixSize];
                for (int i = 0; i < result.Length; i++)
                {
                    // Matrix i starts i * 64 bytes in, so index 2 is read from offset 128.
                    result[i] = Marshal.PtrToStructure<Matrix4x4>(data + i * matrixSize);
                }

                return result;
            });
        }

        public void SetMotionTransformCount(uint transformCount)
        {
            Rpr.CameraSetMotionTransformCount(Ptr, transformCount);
        }

        public uint GetMotionTransformCount()
        {
            return GetInfo(Rpr.CameraInfo.MOTION_TRANSFORMS_COUNT, (data, _) => Marshal.PtrToStructure<uint>(data));
        }

        public void SetSensorSize(Vector2 size)
        {
            Rpr.CameraSetSensorSize(Ptr, size.X, size.Y);
        }

        public Vector2 GetSensorSize()
        {
            // Read as two consecutive floats into a Vector2, the same way as the lens shift.
            return GetInfo(Rpr.CameraInfo.SENSOR_SIZE, (data, _) => Marshal.PtrToStructure<Vector2>(data));
        }

        public void SetLensShift(Vector2 shift)
        {
            Rpr.CameraSetLensShift(Ptr, shift.X, shift.Y);
        }

        public Vector2 GetLensShift()
        {
            return GetInfo(Rpr.CameraInfo.LENS_SHIFT, (data, _) => Marshal.PtrToStructure<Vector2>(data));
        }
    }
}
