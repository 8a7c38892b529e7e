using System;

namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// A named log channel.
    /// </summary>
    public interface ILog
    {
        void Debug(string message);
        void DebugFormat(string format, params object[] args);
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void WarnFormat(string format, params object[] args);
        void Error(string message);
        void Error(Exception exception);
        void ErrorFormat(string format, params object[] args);

        /// <summary>
        /// Logs the start of a scope now and its end, with the time it took, when the result is disposed.
        /// </summary>
        IDisposable Scope(string name = null);
    }
}
