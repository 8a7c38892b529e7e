using global::System;
using global::System.Threading.Tasks;

namespace Daldarix.Common.Interfaces.Boost
{
    /// <summary>
    /// The connection to the Boost cluster-rendering service: signing in, preparing a render
    /// session and reporting its state.
    /// </summary>
    public interface IBoostConnectionManager
    {
        /// <summary>
        /// The service asks the renderer to leave the cluster; the handler completes the source
        /// when it has.
        /// </summary>
        event EventHandler<TaskCompletionSource<bool>> RequestDisconnection;

        bool Connected { get; }

        /// <summary>
        /// The port of the cluster's render service.
        /// </summary>
        int DStellarPort { get; }

        bool GPURender { get; }

        Task<bool> TryConnectAsync();

        Task<bool> PrepareToRender();

        /// <summary>
        /// What runs when the user cancels the session in the service; null for nothing.
        /// </summary>
        void UpdateCancellationAction(Action cancellationAction);

        void FinalizeRender(int result);

        void UpdateRenderJobStatus(int status);

        void SetStatus(int status);
    }
}
