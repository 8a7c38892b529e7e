// Stand-in for the ProRender native libraries: the two-call "get info" answer (size first, then the bytes).
using System;
using System.Runtime.InteropServices;
using System.Text;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace ProRender.StandIn
{
    internal static class Info
    {
        /// <summary>
        /// Reports the byte size of the answer and, when data is given, copies it there; data smaller than
        /// the answer is refused.
        /// </summary>
        public static Status Write(byte[] bytes, long size, IntPtr data, out long sizeRet)
        {
            sizeRet = bytes.Length;
            if (data == IntPtr.Zero)
            {
                return Status.SUCCESS;
            }
            if (size < bytes.Length)
            {
                return Status.ERROR_INVALID_PARAMETER;
            }
            Marshal.Copy(bytes, 0, data, bytes.Length);
            return Status.SUCCESS;
        }

        public static byte[] Of(params float[] values)
        {
            var bytes = new byte[values.Length * sizeof(float)];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        public static byte[] Of(uint value) => BitConverter.GetBytes(value);

        /// <summary>
        /// A flag as a 4-byte boolean.
        /// </summary>
        public static byte[] Of(bool value) => BitConverter.GetBytes(value ? 1 : 0);

        public static byte[] Of(long value) => BitConverter.GetBytes(value);

        public static byte[] Of(IntPtr[] handles)
        {
            var bytes = new byte[handles.Length * IntPtr.Size];
            for (var i = 0; i < handles.Length; i++)
            {
                var handle = IntPtr.Size == 8 ? BitConverter.GetBytes(handles[i].ToInt64()) : BitConverter.GetBytes(handles[i].ToInt32());
                Buffer.BlockCopy(handle, 0, bytes, i * IntPtr.Size, IntPtr.Size);
            }
            return bytes;
        }

        /// <summary>
        /// An ANSI string with its terminating NUL.
        /// </summary>
        public static byte[] Of(string value) => Encoding.Default.GetBytes((value ?? string.Empty) + "\0");
    }
}
