using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Daldarix.Common.PlugIns.Utils
{
    /// <summary>
    /// Finds the process that started this one.
    /// </summary>
    public static class ParentProcessUtils
    {
        /// <summary>
        /// The parent of the current process: on Linux from <c>/proc/self/stat</c>, on Windows from the
        /// process information of the kernel. Throws when the parent has already ended.
        /// </summary>
        public static Process GetParentProcess()
        {
            return Process.GetProcessById(GetParentProcessId());
        }

        private static int GetParentProcessId()
        {
            const string stat = "/proc/self/stat";
            if (File.Exists(stat))
            {
                // "pid (name) state ppid ...": the name may hold spaces and brackets, so count from the last ')'.
                var text = File.ReadAllText(stat);
                var fields = text.Substring(text.LastIndexOf(')') + 2).Split(' ');
                return int.Parse(fields[1], CultureInfo.InvariantCulture);
            }

            var info = new ProcessBasicInformation();
            int returned;
            var status = NtQueryInformationProcess(Process.GetCurrentProcess().Handle, 0, ref info, Marshal.SizeOf(info), out returned);
            if (status != 0)
                throw new InvalidOperationException("Cannot query the parent process (status " + status + ").");
            return info.InheritedFromUniqueProcessId.ToInt32();
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessBasicInformation
        {
            public IntPtr ExitStatus;
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public IntPtr BasePriority;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
            ref ProcessBasicInformation processInformation, int processInformationLength, out int returnLength);
    }
}
