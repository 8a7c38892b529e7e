/*
 * Keeps at most one distributed renderer alive and reports the connection state through Status,
 * whose setter raises StatusChanged only when the value really changes. Connect always disposes
 * any earlier renderer before it builds a new one. If the new renderer fails to connect, Connect
 * disposes it too and leaves the field null. Disconnect, Connect and Dispose each release the
 * renderer the manager owns.
 */
using System;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Interfaces;

namespace Daldarix.Raytrace.Stellar.Adapter.Api;

internal class ClusterManager : IClusterManager, IDisposable
{

    private bool _disposedValue;

    #region Fields

    private ClusterStatus _clusterStatus;

    #endregion Fields

    #region Properties

    public ClusterStatus Status
    {
        get => _clusterStatus;
        set
        {
            // Because of this equality check, setting the same status twice in a row raises
            // StatusChanged once, not twice.
            if (_clusterStatus != value)
            {
                _clusterStatus = value;
                StatusChanged?.Invoke(this, new ClusterStatusEventArgs(RendererErrorCodeEnum.UnknownError));
            }
        }
    }

    #endregion Properties

    #region Events
    public event EventHandler<EventArgs> StatusChanged;
    #endregion Events

    private StellarDistributedRenderer _renderer;

    public bool Connect(string address, int port, bool gpuRender)
    {
        if (_renderer != null)
        {
            _renderer.Dispose();
            _renderer = null;
        }

        _renderer = new StellarDistributedRenderer(address, port, gpuRender);

        if (!_renderer.Connect())
        {
            Status = ClusterStatus.NotConnected;
            _renderer.Dispose();
            _renderer = null;
            return false;
        }

        Status = ClusterStatus.Connected;
        return true;
    }

    /// <summary>
    /// The renderer is handed out as IDisposable but the manager still owns it. A later Connect,
    /// Disconnect or Dispose disposes it, so callers should not keep it past those calls. The
    /// result is null until a Connect succeeds and after a failed one.
    /// </summary>
    public IDisposable GetRenderer()
    {
        return _renderer;
    }

    public void Disconnect()
    {
        _renderer?.Dispose();
        _renderer = null;
        Status = ClusterStatus.NotConnected;
    }

    #region IDisposable


    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                _renderer?.Dispose();
                _renderer = null;
            }

            _disposedValue = true;
        }

    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
