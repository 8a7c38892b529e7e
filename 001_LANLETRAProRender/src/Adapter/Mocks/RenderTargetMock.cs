/*
 * Implements IRenderTarget and IRenderTargetData with auto-properties that hold whatever callers
 * assign, plus fixed answers for the per-canvas queries. Every canvas reports the Beauty layer, 4
 * bytes per component, 4 components per pixel, zero layers, a zero data pointer and a 32-bit
 * four-channel integer format. The size and canvas-setting methods leave the stored properties
 * untouched, so values such as Width or CanvasCount change only through their own setters.
 */
namespace LANLETRA.ProRender.Adapter.Mocks
{
    using System;
    using SharpDX.Direct3D11;

    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Interfaces.Drawing;
    using Daldarix.Common.Interfaces.Framework;
    using Daldarix.Common.Interfaces.Raytrace;

    internal class RenderTargetMock : IRenderTarget, IRenderTargetData
    {
        public RenderLayers ActiveCanvas { get; set; }

        public int ActiveCanvasIndex { get; set; }

        public int Descaling { get; set; }

        /// <summary>
        /// The index is ignored and Beauty always comes back, even when ActiveCanvas has been set
        /// to a different layer.
        /// </summary>
        public RenderLayers Canvas(int canvasIndex)
        {
            return RenderLayers.Beauty;
        }

        public bool Stereo { get; set; }

        public int DescaledWidth { get; set; }

        public int DescaledHeight { get; set; }

        public bool ToonEnabled { get; set; }

        public RenderLayers ToonBaseCanvas { get; set; }

        public Color3F ToonEdgeColor { get; set; }

        public float ToonDetailLevel { get; set; }

        public CameraPostprocessingData PostProcessing { get; set; }

        public bool DenoiserInitialized { get; set; }

        public bool DenoiserEnabled { get; set; }

        public int DenoiserStartPass { get; set; }

        public void Dispose()
        {
        }

        public void DisposeTarget()
        {
        }

        /// <summary>
        /// Together with GetComponentsPerPixel this describes 16 bytes per pixel, so a caller
        /// sizing a buffer for a 100 by 50 canvas would compute 100 * 50 * 16 = 80,000 bytes.
        /// </summary>
        public int GetBytesPerComponent(int canvasIndex)
        {
            return 4;
        }

        public int GetComponentsPerPixel(int canvasIndex)
        {
            return 4;
        }

        /// <summary>
        /// Returns IntPtr.Zero for every canvas and layer, so there is no pixel memory behind this
        /// target to read.
        /// </summary>
        public IntPtr GetData(int canvasIndex, int layerIndex)
        {
            return IntPtr.Zero;
        }

        public Texture2D GetGpuData(int canvasIndex, int layerIndex)
        {
            throw new NotImplementedException();
        }

        public ulong GetMutexAcquire(int canvasIndex, int layerIndex)
        {
            throw new NotImplementedException();
        }
        
        public object GetMutexLockObject()
        {
            throw new NotImplementedException();
        }

        public void SetMutexAcquire(ulong acquire, int canvasIndex, int layerIndex)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reports zero layers for any canvas index, which matches GetData having no buffer to hand
        /// out.
        /// </summary>
        public int GetLayerCount(int canvasIndex)
        {
            return 0;
        }

        public PixelFormats GetPixelFormat(int canvasIndex)
        {
            return PixelFormats.integer4ch32bit;
        }

        public int Height { get; set; }

        public int CanvasCount { get; set; }

        public bool IsHdr { get; set; }

        /// <summary>
        /// Neither this nor SetSingleCanvas updates CanvasCount, ActiveCanvas or ActiveCanvasIndex.
        /// </summary>
        public void SetMultiCanvases(RenderLayers renderLayers)
        {
        }

        public void SetSingleCanvas(RenderLayers renderLayer)
        {
        }

        /// <summary>
        /// Width, Height, DescaledWidth and DescaledHeight keep their previous values; only their
        /// setters change them.
        /// </summary>
        public void SetSize(int width, int height)
        {
        }

        public int Width { get; set; }

        /// <summary>
        /// DenoiserEnabled stays at whatever was last assigned to it.
        /// </summary>
        public void UpdateDenoiserEnabled()
        {
        }

        /// <summary>
        /// The arguments are not copied into ToonEnabled, ToonBaseCanvas, ToonEdgeColor or
        /// ToonDetailLevel.
        /// </summary>
        public void UpdateToon(bool enabled, RenderLayers baseCanvas, Color3F edgeColor, float detailLevel)
        {
        }
    }
}
