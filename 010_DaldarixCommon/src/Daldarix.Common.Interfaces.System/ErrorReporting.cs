using global::System.Threading.Tasks;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Interfaces.System
{
    /// <summary>
    /// Reports the exceptions that nothing handles through the log.
    /// </summary>
    public static class ErrorReporting
    {
        private static readonly ILog Logger = LogManager.GetLogger("ErrorReporting");
        private static bool _initialized;

        /// <summary>
        /// Hooks the unhandled and unobserved exceptions of the application domain; calling it again does nothing.
        /// </summary>
        public static void Initialize()
        {
            if (_initialized)
                return;
            _initialized = true;

            global::System.AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                Logger.Error("Unhandled exception" + (e.IsTerminating ? " (terminating): " : ": ") + e.ExceptionObject);
            TaskScheduler.UnobservedTaskException += (sender, e) =>
                Logger.Error("Unobserved task exception: " + e.Exception);
        }
    }
}
