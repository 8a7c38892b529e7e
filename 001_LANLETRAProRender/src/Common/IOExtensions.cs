/*
 * Builds paths relative to the executing assembly's folder. When GetDirectoryName gives null, the
 * empty base makes Combine return the relative path unchanged.
 */
using System.IO;
using System.Reflection;

namespace LANLETRA.ProRender.Common
{
    static class IOExtensions
    {
        public static string GetExecutingDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
        }

        public static string GetLocalPath(string relativePath)
        {
            return Path.Combine(GetExecutingDirectory(), relativePath);
        }
    }
}
