using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.Drawing.Viewer.View
{
    /// <summary>
    /// Keeps the last finished frame of the viewport target in a buffer of the renderer API, so
    /// the display reads it while the target renders on. The buffer is created when first used;
    /// readers lock it.
    /// </summary>
    public class CopiedRenderTargetProvider : ICopiedRenderTargetProvider
    {
        private readonly IRendererApiManager rendererApiManager;
        private readonly object bufferLock = new object();
        private IRenderTargetBuffer renderTargetBuffer;

        public CopiedRenderTargetProvider(IRendererApiManager rendererApiManager)
        {
            this.rendererApiManager = rendererApiManager;
        }

        public int FrameCount { get; private set; }

        public IRenderTargetBuffer RenderTargetBuffer
        {
            get
            {
                lock (bufferLock)
                {
                    if (renderTargetBuffer == null)
                    {
                        renderTargetBuffer = rendererApiManager.RendererApi.CreateRenderTargetBuffer();
                    }
                    return renderTargetBuffer;
                }
            }
        }

        public void CopyFromRenderTarget(IRenderTarget renderTarget)
        {
            lock (RenderTargetBuffer)
            {
                RenderTargetBuffer.StoreFromRenderTarget(renderTarget);
                FrameCount++;
            }
        }

        public void Shutdown()
        {
            lock (bufferLock)
            {
                renderTargetBuffer?.Dispose();
                renderTargetBuffer = null;
            }
        }
    }
}
