using System;
using System.IO;
using System.Linq;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Directory listing that also works for folders whose path is longer than Windows' 260
    /// characters.
    /// </summary>
    public static class LongDirectory
    {
        private const string LongPathPrefix = @"\\?\";

        /// <summary>
        /// The full paths of the files in the folder that match the pattern (* and ?).
        /// </summary>
        public static string[] GetFiles(string directory, string searchPattern)
        {
            string fullPath = Path.GetFullPath(directory);
            // On Windows a long path is only accepted with the extended-length prefix, which is
            // taken off the results again.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && fullPath.Length >= 248 && !fullPath.StartsWith(LongPathPrefix))
            {
                return Directory.GetFiles(LongPathPrefix + fullPath, searchPattern)
                                .Select(f => f.Substring(LongPathPrefix.Length))
                                .ToArray();
            }
            return Directory.GetFiles(fullPath, searchPattern);
        }
    }
}
