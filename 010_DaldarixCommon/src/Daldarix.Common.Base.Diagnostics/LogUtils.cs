using System.IO;

namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// Log configuration for native libraries that keep their own logs.
    /// </summary>
    public static class LogUtils
    {
        /// <summary>
        /// The log configuration file (in the log folder) that sends the Stellar distribution
        /// library's log to the named file beside the program's own logs; written when missing.
        /// </summary>
        public static string GetLogConfigPathForStellar(string configFileName, string logFileName)
        {
            var configPath = Path.Combine(LogManager.LogFolder, configFileName);
            if (!File.Exists(configPath))
            {
                Directory.CreateDirectory(LogManager.LogFolder);
                File.WriteAllText(configPath, "file=" + Path.Combine(LogManager.LogFolder, logFileName) + "\n");
            }

            return configPath;
        }
    }
}
