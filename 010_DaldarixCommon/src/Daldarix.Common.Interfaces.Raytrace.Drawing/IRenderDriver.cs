using global::System;
using global::System.Threading.Tasks;
using Daldarix.Common.Base.Renderer;

namespace Daldarix.Common.Interfaces.Raytrace.Drawing
{
    /// <summary>
    /// Drives the progressive rendering of the viewport: starts, pauses and restarts renders and
    /// reports finished frames.
    /// </summary>
    public interface IRenderDriver
    {
        event EventHandler<FrameReadyEventArgs> FrameRendered;

        event EventHandler IsPausedChanged;

        event EventHandler<ClusterStatusEventArgs> ClusterStatusChanged;

        IRenderer Renderer { get; }

        bool IsInitialized { get; }

        bool IsPaused { get; }

        /// <summary>
        /// Renders at reduced resolution while the view changes.
        /// </summary>
        bool PreviewMode { get; set; }

        bool AllowPreviewMode { get; set; }

        ConnectionStatus ClusterConnectionStatus { get; }

        void Initialize(bool startPaused);

        void Shutdown();

        /// <summary>
        /// Pauses are counted: each needs its Unpause.
        /// </summary>
        void Pause();

        void Unpause();

        /// <summary>
        /// Restarts the render from the first iteration.
        /// </summary>
        void Invalidate();

        /// <summary>
        /// Hands the renderer to an inline (final) render until RevertRenderConditionsForInline.
        /// </summary>
        void SetRenderConditionsForInline(bool enableDenoiser);

        void RevertRenderConditionsForInline();

        Task<bool> ReinitializeClusterFromUserSettings();
    }
}
