/*
 * Declares the viewport's render target together with a display copy and per-layer textures drawn
 * from that copy, addressed by canvas index and then layer index. It also carries the sizing state
 * the targets render at, including descaling and the tile bounds, plus setup, shutdown and offline
 * switching.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Raytrace.Drawing.Viewer.Drawing;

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

        int CanvasCount { get; }

        int ActiveCanvasIndex { get; }

        int Descaling { get; set; }

        Int2 CurrentSize { get; }

        Int2 CurrentPixelDimensions { get; }

        /// <summary>
        /// Tile bounds can be set one corner at a time here or both together through SetTileBounds.
        /// </summary>
        Int2 TileBoundMin { get; set; }

        Int2 TileBoundMax { get; set; }

        void InitializeTargets();

        void Shutdown();

        int LayerCount(int canvasIndex);

        RenderTargetTextureAssetUsage GetTextureAsset(int canvasIndex, int layerIndex);

        void SetTileBounds(Int2 min, Int2 max);

        void SetCameraAspectRatio(Float2 aspectRatio);

        void SetOffline(bool offline, IRenderOutputSettings renderOutputSettings);
    }
}
