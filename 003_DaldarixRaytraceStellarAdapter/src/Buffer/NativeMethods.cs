using System;
using System.Runtime.InteropServices;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer
{
    /// <summary>
    /// Win32 calls for the shared-texture buffers.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Closes an NT handle, such as the shared handle of a texture; a zero handle is ignored.
        /// </summary>
        public static bool CloseNtHandle(IntPtr handle)
        {
            return handle != IntPtr.Zero && CloseHandle(handle);
        }
    }
}
