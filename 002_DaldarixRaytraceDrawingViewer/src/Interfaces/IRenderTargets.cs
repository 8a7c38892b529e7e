using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
    /// <summary>
    /// The viewport's render target, its copy for display and the per-layer textures made from
    /// that copy.
    /// </summary>
    public interface IRenderTargets
    {
        IRenderTarget NormalModeTarget { get; }

        ICopiedRenderTargetProvider NormalModeCopy { get; }

        bool IsInitialized { get; }

        int Descaling { get; set; }

        void InitializeTargets();

        void Shutdown();
    }
}
