using System;
using System.Runtime.InteropServices;

namespace LANLETRA.ProRender.GraphicsTools
{
    /// <summary>
    /// Win32 calls for the shared-texture path.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Closes an NT handle, such as a shared resource handle of a texture.
        /// </summary>
        public static bool CloseNtHandle(IntPtr handle)
        {
            return CloseHandle(handle);
        }
    }
}
