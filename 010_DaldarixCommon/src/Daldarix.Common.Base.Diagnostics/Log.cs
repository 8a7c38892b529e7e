namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// The application's default log channel, for code that keeps no logger of its own.
    /// </summary>
    public static class Log
    {
        private static readonly ILog Logger = LogManager.GetLogger("Application");

        public static void Debug(string message) { Logger.Debug(message); }
        public static void Info(string message) { Logger.Info(message); }
        public static void Warn(string message) { Logger.Warn(message); }
    }
}
