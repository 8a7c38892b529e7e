using System;
using Daldarix.Common.Base.Collections;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    /// <summary>
    /// Textures keyed by the name of their source image; disposing the collection disposes the
    /// textures.
    /// </summary>
    public class StellarVizTextures : VizCollection<StellarVizTexture>, IDisposable
    {
        private bool _disposed;

        ~StellarVizTextures()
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

            // From the finalizer the textures are left alone; they may already be finalized.
            if (disposing)
            {
                foreach (var texture in Items)
                {
                    texture.Dispose();
                }
            }

            _disposed = true;
        }
    }
}
