using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// Hands out loggers. Every logger writes to one file per application name,
    /// &lt;local application data&gt;/Daldarix/Logs/&lt;application name&gt;.log, and echoes to the error stream.
    /// </summary>
    public static class LogManager
    {
        private static readonly object WriteLock = new object();
        private static string _appNameOverride;
        private static string _logFilePath;

        /// <summary>
        /// The application name that names the log file; by default the entry assembly's name. Loggers
        /// created before it was set follow it too.
        /// </summary>
        public static string AppNameOverride
        {
            get { return _appNameOverride; }
            set
            {
                lock (WriteLock)
                {
                    _appNameOverride = value;
                    _logFilePath = null;
                }
            }
        }

        /// <summary>
        /// The folder that holds the log files.
        /// </summary>
        public static string LogFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Daldarix", "Logs"); }
        }

        /// <summary>
        /// The file the lines go to, worked out (and its folder created) once per application name.
        /// </summary>
        private static string LogFilePath()
        {
            if (_logFilePath == null)
            {
                var name = _appNameOverride;
                if (string.IsNullOrEmpty(name))
                {
                    var entry = Assembly.GetEntryAssembly();
                    name = entry != null ? entry.GetName().Name : Process.GetCurrentProcess().ProcessName;
                }
                foreach (var c in Path.GetInvalidFileNameChars())
                    name = name.Replace(c, '_');
                Directory.CreateDirectory(LogFolder);
                _logFilePath = Path.Combine(LogFolder, name + ".log");
            }
            return _logFilePath;
        }

        /// <summary>
        /// Gets a logger named after the class that calls this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILog GetLogger()
        {
            var method = new StackFrame(1, false).GetMethod();
            var type = method != null ? method.DeclaringType : null;
            return new Logger(type != null ? type.FullName : "Log");
        }

        /// <summary>
        /// Gets a logger with the given name.
        /// </summary>
        public static ILog GetLogger(string name)
        {
            return new Logger(name);
        }

        internal static void Write(string level, string logger, string message)
        {
            var line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1,-5}] {2} - {3}", DateTime.Now, level, logger, message);
            lock (WriteLock)
            {
                Console.Error.WriteLine(line);
                try
                {
                    File.AppendAllText(LogFilePath(), line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // The console line stands when the file cannot be written.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        private sealed class Logger : ILog
        {
            private readonly string _name;

            public Logger(string name)
            {
                _name = name;
            }

            public void Debug(string message) { Write("DEBUG", _name, message); }
            public void DebugFormat(string format, params object[] args) { Debug(string.Format(format, args)); }
            public void Info(string message) { Write("INFO", _name, message); }
            public void InfoFormat(string format, params object[] args) { Info(string.Format(format, args)); }
            public void Warn(string message) { Write("WARN", _name, message); }
            public void WarnFormat(string format, params object[] args) { Warn(string.Format(format, args)); }
            public void Error(string message) { Write("ERROR", _name, message); }
            public void Error(Exception exception) { Error(exception.ToString()); }
            public void ErrorFormat(string format, params object[] args) { Error(string.Format(format, args)); }

            public IDisposable Scope(string name = null)
            {
                if (name == null)
                {
                    var method = new StackFrame(1, false).GetMethod();
                    name = method != null ? method.Name : "scope";
                }
                return new LogScope(this, name);
            }
        }

        private sealed class LogScope : IDisposable
        {
            private readonly ILog _log;
            private readonly string _name;
            private readonly Stopwatch _watch = Stopwatch.StartNew();

            public LogScope(ILog log, string name)
            {
                _log = log;
                _name = name;
                _log.Debug("Enter " + name);
            }

            public void Dispose()
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "Leave {0} ({1} ms)", _name, _watch.ElapsedMilliseconds));
            }
        }
    }
}
