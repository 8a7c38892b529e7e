/*
 * Declares delegate signatures for the Radeon ProRender native library: a frame-buffer flush
 * function that returns a status, and a progress callback.
 */
using System;
using System.Runtime.InteropServices;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender
{
    /// <summary>
    /// Winapi uses the platform default convention.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate Status RprContextFlushFrameBuffersFunction(IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate void RprTimeFuncCallback(float progress, IntPtr userData);
}
