using System;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    /// <summary>
    /// Meshes keyed by name; disposing the collection disposes the meshes.
    /// </summary>
    public class StellarVizMeshes : VizCollection<StellarVizMesh>, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger("Stellar");
        private bool _disposed;

        ~StellarVizMeshes()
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

            // From the finalizer the meshes are left alone; they may already be finalized.
            if (disposing)
            {
                foreach (var mesh in Items)
                {
                    mesh.Dispose();
                }
            }

            _disposed = true;
        }

        public void AddMesh(StellarVizMesh mesh)
        {
            // A mesh without a name cannot be keyed, so it is dropped.
            if (mesh.Name == null)
                return;

            Add(mesh.Name, mesh, log);
        }
    }
}
