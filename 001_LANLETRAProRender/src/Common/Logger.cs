/*
 * RprLog sends each message to a shared logger named "ProRender" at the matching level, and passes
 * a level-prefixed copy to WriteToOutput. RprLogger adds its context name before each message and
 * forwards to RprLog. TrackTime returns a disposable that logs "started" when created and
 * "finished" when disposed, so it is meant to wrap a block in using. Elapsed milliseconds are
 * logged only when EnvironmentVariables.LogMetrics is set; otherwise a tracker without a stopwatch
 * is used.
 */
using System;
using System.Diagnostics;
using static LANLETRA.ProRender.Adapter.RprApi;
using Daldarix.Common.Base.Diagnostics;

namespace LANLETRA.ProRender.Common
{
    static class RprLog
    {
        /// <summary>
        /// Created once on first use of RprLog and shared by all RprLogger instances.
        /// </summary>
        public static ILog Logger { get; } = LogManager.GetLogger("ProRender");

        public static void Debug(string message)
        {
            RprLog.Logger.Debug(message);
            WriteToOutput("DEBUG  " + message);
        }

        public static void Info(string message)
        {
            RprLog.Logger.Info(message);
            WriteToOutput("INFO  " + message);
        }

        public static void Warn(string message)
        {
            RprLog.Logger.Warn(message);
            WriteToOutput("WARN  " + message);
        }

        public static void Error(Exception ex) => Error(ex.ToString());

        public static void Error(string message)
        {
            RprLog.Logger.Error(message);
            WriteToOutput("ERROR  " + message);
        }

        static void WriteToOutput(string message)
        {
        }
    }

    class RprLogger
    {
        private readonly string _contextName;

        public RprLogger(string contextName)
        {
            _contextName = contextName;
        }

        /// <summary>
        /// Messages come out as "context: message", with the level prefix added by RprLog.
        /// </summary>
        public void Debug(string message) => RprLog.Debug(_contextName + ": " + message);
        public void Info(string message) => RprLog.Info(_contextName + ": " + message);
        public void Warn(string message) => RprLog.Warn(_contextName + ": " + message);
        public void Error(Exception ex) => Error(ex.ToString());
        public void Error(string message) => RprLog.Error(_contextName + ": " + message);

        /// <summary>
        /// Both trackers log the same start and finish lines; only the real one measures and
        /// reports duration.
        /// </summary>
        public IDisposable TrackTime(string message)
        {
            if (!EnvironmentVariables.LogMetrics)
                return new RprTimeTrackerMock(this, message);

            return new RprTimeTracker(this, message);
        }
    }

    class RprTimeTrackerMock : IDisposable
    {
        private readonly RprLogger _logger;
        private readonly string _label;

        public RprTimeTrackerMock(RprLogger logger, string label)
        {
            _logger = logger;
            _label = label;
            _logger.Debug(_label + ", started");
        }

        public void Dispose()
        {
            _logger.Debug(_label + ", finished");
        }
    }

    class RprTimeTracker : IDisposable
    {
        private readonly RprLogger _logger;
        private readonly Stopwatch _stopwatch;
        private readonly string _label;

        public RprTimeTracker(RprLogger logger, string label)
        {
            _logger = logger;
            _label = label;
            // Timing starts in the constructor, so it covers everything between TrackTime and
            // Dispose.
            _stopwatch = Stopwatch.StartNew();
            _logger.Debug(_label + ", started");
        }

        public void Dispose()
        {
            _stopwatch.Stop();
            _logger.Debug($"{_label}, finished: {_stopwatch.ElapsedMilliseconds}ms");
        }
    }
}
