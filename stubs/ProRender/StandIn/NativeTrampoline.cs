// Stand-in for the renderer library's exported extension functions: a native code pointer for a managed
// callback. The runtime maps a pointer made from a delegate straight back to that delegate (of this
// assembly's delegate type), so the caller could not bind it to its own delegate type; the pointer handed
// out is therefore a small native jump (x86-64) to the delegate's entry point.
using System;
using System.Runtime.InteropServices;

namespace ProRender.StandIn
{
    internal static class NativeTrampoline
    {
        private const int ProtReadWriteExec = 1 | 2 | 4;
        private const int MapPrivateAnonymous = 0x02 | 0x20;
        private const uint MemCommitReserve = 0x1000 | 0x2000;
        private const uint PageExecuteReadWrite = 0x40;

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, IntPtr offset);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr VirtualAlloc(IntPtr address, UIntPtr size, uint allocationType, uint protection);

        /// <summary>
        /// Native code "mov rax, target; jmp rax" in executable memory that is never freed.
        /// </summary>
        public static IntPtr JumpTo(IntPtr target)
        {
            if (IntPtr.Size != 8)
            {
                throw new PlatformNotSupportedException("The stand-in's native entry points need a 64-bit process.");
            }

            var code = new byte[12];
            code[0] = 0x48;
            code[1] = 0xB8;
            BitConverter.GetBytes(target.ToInt64()).CopyTo(code, 2);
            code[10] = 0xFF;
            code[11] = 0xE0;

            var memory = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? VirtualAlloc(IntPtr.Zero, new UIntPtr((uint)code.Length), MemCommitReserve, PageExecuteReadWrite)
                : mmap(IntPtr.Zero, new UIntPtr(4096), ProtReadWriteExec, MapPrivateAnonymous, -1, IntPtr.Zero);
            if (memory == IntPtr.Zero || memory == new IntPtr(-1))
            {
                throw new InvalidOperationException("No executable memory for a native entry point.");
            }

            Marshal.Copy(code, 0, memory, code.Length);
            return memory;
        }
    }
}
