/*
 * Implements IRenderTargetBuffer with no storage: every size and count reads as zero, data
 * pointers are null or zero, storing from a render target does nothing, and the three mutex
 * members throw NotSupportedException.
 */
using System;
using Daldarix.Common.Interfaces.Raytrace;

namespace LANLETRA.ProRender.Adapter.Mocks
{
    internal class RenderTargetBufferMock : IRenderTargetBuffer
    {
        public int Width => 0;

        public int Height => 0;

        public int CanvasCount => 0;

        public bool IsHdr => false;

        public void Dispose()
        {
        }

        public int GetBytesPerComponent(int canvasIndex) => 0;

        public int GetComponentsPerPixel(int canvasIndex) => 0;

        public IntPtr GetData(int canvasIndex, int layerIndex) => IntPtr.Zero;

        public SharpDX.Direct3D11.Texture2D GetGpuData(int canvasIndex, int layerIndex) => null;

        public int GetLayerCount(int canvasIndex) => 0;

        public PixelFormats GetPixelFormat(int canvasIndex) => (PixelFormats)1;

        /// <summary>
        /// Keeps nothing from the target, so all later reads still report zero sizes and counts.
        /// </summary>
        public void StoreFromRenderTarget(IRenderTarget renderTarget)
        {
        }
        /// <summary>
        /// Callers that read through this type must not use the mutex members, because each of them
        /// throws.
        /// </summary>
        public ulong GetMutexAcquire(int canvasIndex, int layerIndex)
        {
            throw new NotSupportedException();
        }

        public object GetMutexLockObject()
        {
            throw new NotSupportedException();
        }

        public void SetMutexAcquire(ulong acquire, int canvasIndex, int layerIndex)
        {
            throw new NotSupportedException();
        }
    }
}
