/*
 * Keeps decals in a collection keyed by each decal's name and owns their cleanup. An explicit
 * Dispose disposes every held decal. The finalizer path only marks the collection as disposed.
 */
using System;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Raytrace.Stellar.Adapter.Data;

public class StellarVizDecals : VizCollection<StellarVizDecal>, IDisposable
{
    #region Private Fields

    private static readonly ILog Log = LogManager.GetLogger("Stellar");

    private bool _disposed;

    #endregion

    #region Destructor

    ~StellarVizDecals()
    {
        Dispose(false);
    }

    #endregion

    #region IDisposable Methods

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion

    #region Protected Methods

    protected virtual void Dispose(bool disposing)
    {
        // Repeated Dispose calls return here, so decals are disposed at most once through this
        // collection.
        if (_disposed)
        {
            return;
        }

        if (disposing)
        {
            // Decals are touched only on an explicit Dispose, because during finalization they may
            // already have been finalized themselves.
            foreach (var decal in Items)
            {
                decal.Dispose();
            }
        }

        _disposed = true;
    }
    #endregion
    #region Public Methods

    public void AddDecal(StellarVizDecal decal)
    {
        // The name is the collection key, so an unnamed decal is dropped without being added or
        // logged.
        if (decal.Name is null)
        {
            return;
        }

        Add(decal.Name, decal, Log);
    }
    #endregion
}
