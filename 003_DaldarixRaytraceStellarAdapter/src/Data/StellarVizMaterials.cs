using System;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    /// <summary>
    /// Collection of <see cref="StellarVizMaterial"/> items.
    /// </summary>
    public class StellarVizMaterials : VizCollection<StellarVizMaterial>, IDisposable
    {
        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger("Stellar");

        /// <summary>
        /// The _disposed.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Event triggered when a material is added.
        /// </summary>
        public event EventHandler<string> MaterialAdded;

        /// <summary>
        /// The finalizer for the <see cref="StellarVizMaterials"/> class.
        /// </summary>
        ~StellarVizMaterials()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Cleanup is already done, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">
        /// Values indicating whether the object is being diposed or finalize is disposing the object.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing, so each material is disposed at most once.
            if (this._disposed)
            {
                return;
            }

            // Materials are disposed only on the explicit Dispose path, because from the finalizer
            // they may already have been finalized.
            if (disposing)
            {
                // free managed objects here
                foreach (var item in this.Items)
                {
                    item.Dispose();
                }

                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            this._disposed = true;
        }

        /// <summary>
        /// Add a material.
        /// </summary>
        /// <param name="material">
        /// The material.
        /// </param>
        public void AddMaterial(StellarVizMaterial material)
        {
            // A material without a name is skipped silently. It is not added and no MaterialAdded
            // event is raised.
            if (material.Name == null)
            {
                return;
            }

            this.Add(material.Name, material, log);
            // Raised after the add. With no subscribers nothing happens.
            this.MaterialAdded?.Invoke(this, material.Name);
        }
    }
}
