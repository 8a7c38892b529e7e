/*
 * Static queries on post-processing devices by index: device count, name, identifiers and two
 * capability flags, each read from the native device-info call into a local or a temporary
 * unmanaged buffer.
 */
using System;

namespace LANLETRA.ProRender.RprPp
{
    internal static class RprPpDeviceInfo
    {
        public static uint GetDeviceCount()
        {
            RprPp.GetDeviceCount(out var deviceCount);
            return deviceCount;
        }

        public static string GetName(uint deviceId)
        {
            // The first call passes a null buffer and zero size so only the name's byte size comes
            // back.
            RprPp.GetDeviceInfo(deviceId, RprPp.DeviceInfo.NAME, IntPtr.Zero, 0, out long size);
            var data = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)size);
            try
            {
                RprPp.GetDeviceInfo(deviceId, RprPp.DeviceInfo.NAME, data, size, out _);
                // Reads size - 1 characters, leaving out the last byte; a reported size of 9 gives
                // an 8-character string.
                return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(data, (int)size - 1);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(data);
            }
        }

        public static unsafe long GetLUID(uint deviceId)
        {
            long luid = 0;
            RprPp.GetDeviceInfo(deviceId, RprPp.DeviceInfo.LUID, (IntPtr)(&luid), sizeof(long), out _);
            return luid;
        }
        
        public static unsafe long GetUUID(uint deviceId)
        {
            long uuid = 0;
            RprPp.GetDeviceInfo(deviceId, RprPp.DeviceInfo.UUID, (IntPtr)(&uuid), sizeof(long), out _);
            return uuid;
        }

        public static unsafe bool SupportHardwareRayTracing(uint deviceId)
        {
            uint hwRt = 0;
            RprPp.GetDeviceInfo(deviceId, RprPp.DeviceInfo.SUPPORT_HARDWARE_RAY_TRACING, (IntPtr) (&hwRt), sizeof(uint),
                out _);
            // Only the exact value 1 counts as supported; 0 or any other value gives false.
            return hwRt == 1u;
        }
        
        public static unsafe bool SupportGpuDenoiser(uint deviceId)
        {
            uint hwRt = 0;
            RprPp.GetDeviceInfo(deviceId, RprPp.DeviceInfo.SUPPORT_GPU_DENOISER, (IntPtr) (&hwRt), sizeof(uint),
                out _);
            return hwRt == 1u;
        }
    }
}
