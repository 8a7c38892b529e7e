using System;

namespace Daldarix.Common.Interfaces
{
    /// <summary>
    /// The connection of a renderer to a render cluster.
    /// </summary>
    public interface IClusterManager
    {
        ClusterStatus Status { get; }

        /// <summary>
        /// Raised with a <see cref="Base.Renderer.ClusterStatusEventArgs"/> when <see cref="Status"/> changes.
        /// </summary>
        event EventHandler<EventArgs> StatusChanged;

        /// <summary>
        /// Connects to the cluster at the address; false when it cannot be reached.
        /// </summary>
        bool Connect(string address, int port, bool gpuRender);

        /// <summary>
        /// The cluster's renderer, or null when not connected.
        /// </summary>
        IDisposable GetRenderer();

        void Disconnect();
    }

    /// <summary>
    /// The state of a render cluster connection. Names of one state share a value.
    /// </summary>
    public enum ClusterStatus
    {
        NotConnected,
        Connecting,

        /// <summary>
        /// Connected and ready to render.
        /// </summary>
        Connected,
        Ready = Connected
    }
}
