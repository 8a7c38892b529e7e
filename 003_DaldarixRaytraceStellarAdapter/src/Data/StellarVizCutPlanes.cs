using System;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarVizCutPlanes : VizCollection<StellarVizCutPlane>, IDisposable
    {
        #region Variables ...
        private static readonly ILog log = LogManager.GetLogger("Stellar");
        private bool _disposed;
        #endregion

        #region c'tor/d'tor ...
        /// <summary>
        /// Finalizer
        /// </summary>
        ~StellarVizCutPlanes()
        {
            this.Dispose(false);
        }

        #region IDisposable members...
        /// <summary>
        /// Dispose calling class and GC.SupressFinalize to prevent GC overhead. This method is for calling (internal or external by user)
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // The planes are already released here, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Explicitly dispose all contained cut planes.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            //Avoid multiple calls
            if (this._disposed)
                return;

            #region Dispose managed and unmanaged objects ...
            // From the finalizer the contained planes are left alone, because they may already
            // have been finalized.
            if (disposing)
            {
                foreach (StellarVizCutPlane cutPlane in this.Items)
                {
                    cutPlane.Dispose();
                }
            }
            #endregion

            //Prevent double dispose
            this._disposed = true;
        }
        #endregion
        #endregion

        #region Methods ...

        public void AddCutPlane(StellarVizCutPlane cutPlane)
        {
            // A plane without a name is dropped silently, so this collection never disposes it and
            // the caller keeps ownership. An empty name still passes this check.
            if (cutPlane.Name == null)
            {
                return;
            }

            Add(cutPlane.Name, cutPlane, log);
        }

        #endregion
    }
}
