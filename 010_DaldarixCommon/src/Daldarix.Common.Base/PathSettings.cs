using System;
using System.IO;

namespace Daldarix.Common.Base
{
    /// <summary>
    /// Where the program keeps its files.
    /// </summary>
    public static class PathSettings
    {
        private const string ProductFolder = "NorvaTra";

        public static class FolderPaths
        {
            /// <summary>
            /// Per-user local data (caches).
            /// </summary>
            public static string LocalAppDataViz
            {
                get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProductFolder); }
            }

            /// <summary>
            /// Data shared by all users of the machine.
            /// </summary>
            public static string ProgramDataViz
            {
                get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProductFolder); }
            }

            /// <summary>
            /// Temporary files.
            /// </summary>
            public static string TempViz
            {
                get { return Path.Combine(Path.GetTempPath(), ProductFolder); }
            }
        }
    }
}
