using System;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    /// <summary>
    /// Shapes keyed by the name of the instance they were created for; disposing the collection
    /// disposes the shapes.
    /// </summary>
    public class StellarVizShapes : VizCollection<StellarVizShape>, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger("Stellar");
        private bool _disposed;

        ~StellarVizShapes()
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
            if (_disposed)
                return;

            // From the finalizer the shapes are left alone; they may already be finalized.
            if (disposing)
            {
                foreach (var shape in Items)
                {
                    shape.Dispose();
                }
            }

            _disposed = true;
        }

        public void AddShape(StellarVizShape shape)
        {
            // A shape without a name cannot be keyed, so it is dropped.
            if (shape.Name == null)
                return;

            Add(shape.Name, shape, log);
        }
    }
}
