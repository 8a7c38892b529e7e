// Stand-in for the connection to the Boost cluster-rendering service (the service cannot be had here): it
// never reaches the service, so it is not connected, cannot connect or prepare a render, and never asks
// the renderer to leave the cluster.
using System;
using System.Threading.Tasks;
using Daldarix.Common.Interfaces.Boost;

namespace Boost.Connection
{
    /// <summary>
    /// The connection to the Boost service. There is no service to sign in to, so it stays disconnected;
    /// the render session reports have nobody to go to.
    /// </summary>
    public class BoostConnectionManager : IBoostConnectionManager
    {
        /// <summary>
        /// Only the service raises it, and it is never connected.
        /// </summary>
        public event EventHandler<TaskCompletionSource<bool>> RequestDisconnection
        {
            add { }
            remove { }
        }

        public bool Connected
        {
            get { return false; }
        }

        /// <summary>
        /// No session, so no render service port.
        /// </summary>
        public int DStellarPort
        {
            get { return 0; }
        }

        public bool GPURender
        {
            get { return false; }
        }

        public Task<bool> TryConnectAsync()
        {
            return Task.FromResult(false);
        }

        public Task<bool> PrepareToRender()
        {
            return Task.FromResult(false);
        }

        public void UpdateCancellationAction(Action cancellationAction)
        {
        }

        public void FinalizeRender(int result)
        {
        }

        public void UpdateRenderJobStatus(int status)
        {
        }

        public void SetStatus(int status)
        {
        }
    }
}
