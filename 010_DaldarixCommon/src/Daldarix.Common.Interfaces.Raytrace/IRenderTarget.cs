using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// Pixels a renderer produced: per canvas (render layer) and layer (stereo eye).
    /// </summary>
    public interface IRenderTargetData
    {
        int Width { get; }

        int Height { get; }

        int CanvasCount { get; }

        bool IsHdr { get; }

        int GetBytesPerComponent(int canvasIndex);

        int GetComponentsPerPixel(int canvasIndex);

        PixelFormats GetPixelFormat(int canvasIndex);

        int GetLayerCount(int canvasIndex);

        /// <summary>
        /// The pixels in system memory; IntPtr.Zero when there are none.
        /// </summary>
        IntPtr GetData(int canvasIndex, int layerIndex);
    }

    /// <summary>
    /// The target a renderer renders into: size, canvases, stereo, descaling and the
    /// post-processing (toon, denoiser, camera effects) applied to its pixels. Its pixels are read
    /// in system memory; a <see cref="IRenderTargetBuffer"/> copy also shares them on the GPU.
    /// </summary>
    public interface IRenderTarget : IDisposable
    {
        int Width { get; }

        int Height { get; }

        int CanvasCount { get; }

        bool IsHdr { get; }

        int GetBytesPerComponent(int canvasIndex);

        int GetComponentsPerPixel(int canvasIndex);

        PixelFormats GetPixelFormat(int canvasIndex);

        int GetLayerCount(int canvasIndex);

        /// <summary>
        /// The pixels in system memory; IntPtr.Zero when there are none.
        /// </summary>
        IntPtr GetData(int canvasIndex, int layerIndex);

        RenderLayers ActiveCanvas { get; set; }

        int ActiveCanvasIndex { get; set; }

        /// <summary>
        /// The factor by which the rendered size is divided (1 = full size).
        /// </summary>
        int Descaling { get; set; }

        int DescaledWidth { get; }

        int DescaledHeight { get; }

        bool Stereo { get; set; }

        bool ToonEnabled { get; set; }

        RenderLayers ToonBaseCanvas { get; set; }

        Color3F ToonEdgeColor { get; set; }

        float ToonDetailLevel { get; set; }

        CameraPostprocessingData PostProcessing { get; set; }

        bool DenoiserEnabled { get; set; }

        int DenoiserStartPass { get; set; }

        RenderLayers Canvas(int canvasIndex);

        void SetSingleCanvas(RenderLayers renderLayer);

        void SetMultiCanvases(RenderLayers renderLayers);

        void SetSize(int width, int height);

        void UpdateDenoiserEnabled();

        void UpdateToon(bool enabled, RenderLayers baseCanvas, Color3F edgeColor, float detailLevel);

        void DisposeTarget();
    }

    /// <summary>
    /// A copy of a render target's pixels that stays readable while the target renders on.
    /// </summary>
    public interface IRenderTargetBuffer : IRenderTargetData, IDisposable
    {
        void StoreFromRenderTarget(IRenderTarget renderTarget);

        /// <summary>
        /// The shared GPU texture of the pixels, or null when they are only in system memory.
        /// </summary>
        SharpDX.Direct3D11.Texture2D GetGpuData(int canvasIndex, int layerIndex);

        /// <summary>
        /// The keyed-mutex key with which the reader acquires the shared texture.
        /// </summary>
        ulong GetMutexAcquire(int canvasIndex, int layerIndex);

        void SetMutexAcquire(ulong acquire, int canvasIndex, int layerIndex);

        object GetMutexLockObject();
    }

    /// <summary>
    /// The first canvas and layer forms of the <see cref="IRenderTargetBuffer"/> GPU members.
    /// </summary>
    public static class RenderTargetDataExtensions
    {
        public static SharpDX.Direct3D11.Texture2D GetGpuData(this IRenderTargetBuffer data)
        {
            return data.GetGpuData(0, 0);
        }

        public static ulong GetMutexAcquire(this IRenderTargetBuffer data)
        {
            return data.GetMutexAcquire(0, 0);
        }
    }
}
