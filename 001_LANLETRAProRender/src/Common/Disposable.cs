using System;

namespace LANLETRA.ProRender.Common
{
    /// <summary>
    /// Dispose pattern base: Dispose() runs Dispose(true) and skips the finalizer, which runs
    /// Dispose(false) for an object never disposed. Derived classes release managed state only
    /// when disposing is true.
    /// </summary>
    internal abstract class Disposable : IDisposable
    {
        ~Disposable()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
