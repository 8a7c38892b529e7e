/*
 * Defines the base contract for scene items: a StellarVizScene reference and a Disposed flag,
 * alongside IDisposable.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Data {
    public interface IStellarVizSceneItem : IDisposable {
        #region Properties

        StellarVizScene StellarVizScene { get; }
        bool Disposed { get; }

        #endregion
    }
}
