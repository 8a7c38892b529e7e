using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
    /// <summary>
    /// Holds the last finished frame of a render target in a buffer, so it can be displayed
    /// while the target renders the next one.
    /// </summary>
    public interface ICopiedRenderTargetProvider
    {
        /// <summary>
        /// The number of frames copied so far.
        /// </summary>
        int FrameCount { get; }

        IRenderTargetBuffer RenderTargetBuffer { get; }

        void CopyFromRenderTarget(IRenderTarget renderTarget);

        void Shutdown();
    }
}
