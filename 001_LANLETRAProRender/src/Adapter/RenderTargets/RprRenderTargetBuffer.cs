/*
 * Copies render target canvas outputs into RprPp buffers and maps them for CPU reads.
 * StoreFromRenderTarget runs under the target's Lock and refreshes the cached layout from the
 * target. It reallocates a grid of buffers, layers by canvases, when the layer count, canvas count
 * or any canvas size changes, then drops open mappings and issues one image-to-buffer copy per
 * cell. GetData maps a cell on first request and keeps that mapping until the next store or until
 * the resources are freed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RprPp;
using Daldarix.Common.Interfaces.Raytrace;
using Int2 = Daldarix.Common.Base.Types.Int2;

namespace LANLETRA.ProRender.Adapter.RenderTargets
{
    internal class RprRenderTargetBuffer : Disposable, IRenderTargetBuffer
    {
        #region Fields

        private readonly RprPpContext _rprppContext;

        /// <summary>
        /// Indexed [layer, canvas] and null until the first store.
        /// </summary>
        private RprPpBuffer[,] _buffers;

        /// <summary>
        /// Same shape as _buffers; a null entry means that cell has not been mapped since the last
        /// copy.
        /// </summary>
        private RprPpBuffer.Mapping[,] _mappings;

        #endregion


        #region Properties

        public int LayerCount { get; protected set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int CanvasCount { get; private set; }

        public bool IsHdr { get; private set; }

        public List<CanvasInfo> CanvasInfos { get; } = new List<CanvasInfo>();

        #endregion

        public RprRenderTargetBuffer(RprPpContext rprppContext)
        {
            _rprppContext = rprppContext;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                FreeResources();
            }

            base.Dispose(disposing);
        }

        private void FreeResources()
        {
            if (_buffers != null)
            {
                for (int i = 0; i < _buffers.GetLength(0); ++i)
                {
                    for (int j = 0; j < _buffers.GetLength(1); ++j)
                    {
                        // Each mapping is disposed before the buffer it maps.
                        _mappings[i, j]?.Dispose();
                        _buffers[i, j].Dispose();
                    }
                }

                _mappings = null;
                _buffers = null;
            }
        }

        /// <summary>
        /// Compares the cached layout with the target's layer 0; a change seen by the outer check
        /// that leaves the layer count, canvas count and every Size equal only refreshes the cached
        /// fields and keeps the buffers.
        /// </summary>
        private bool NeedToReinitOutData(RprRenderTarget target)
        {
            if (LayerCount != target.LayerCount)
                return true;

            if (CanvasInfos.Count != target.Layers[0].Canvases.Count)
                return true;

            for (int i = 0; i < CanvasInfos.Count; ++i)
                if (CanvasInfos[i].Size != target.Layers[0].Canvases[i].Info.Size)
                    return true;

            return false;
        }


        public void StoreFromRenderTarget(IRenderTarget renderTarget)
        {
            // Expects an RprRenderTarget, whose Lock and Layers it reads.
            var target = renderTarget as RprRenderTarget;
            lock (target.Lock)
            {
                if (_buffers == null ||
                    target.LayerCount != LayerCount ||
                    target.Width != Width || target.Height != Height ||
                    target.CanvasCount != CanvasCount ||
                    target.IsHdr != IsHdr)
                {
                    // Evaluated before CanvasInfos is refreshed, because it compares the old infos
                    // with the target.
                    bool needReinitOut = NeedToReinitOutData(target);
                    CanvasInfos.Clear();
                    CanvasInfos.AddRange(target.Layers[0].Canvases.Select(c => c.Info));
                    CanvasCount = CanvasInfos.Count;
                    LayerCount = target.LayerCount;
                    Width = target.Width;
                    Height = target.Height;
                    IsHdr = target.IsHdr;

                    if (needReinitOut || _buffers == null)
                    {
                        FreeResources();

                        _buffers = new RprPpBuffer[LayerCount, CanvasCount];
                        _mappings = new RprPpBuffer.Mapping[LayerCount, CanvasCount];

                        for (int i = 0; i < LayerCount; ++i)
                        {
                            for (int j = 0; j < CanvasCount; ++j)
                            {
                                // Each canvas column gets buffers of that canvas's Size, and the
                                // same size is used for every layer.
                                _buffers[i, j] = new RprPpBuffer(_rprppContext, CanvasInfos[j].Size);
                            }
                        }
                    }
                }

                // Runs on every store, releasing each mapping before its copy so that GetData maps
                // the cell again afterwards.
                for (int j = 0; j < CanvasCount; ++j)
                {
                    for (int i = 0; i < GetLayerCount(j); ++i)
                    {
                        _mappings[i, j]?.Dispose();
                        _mappings[i, j] = null;

                        // Reads the target's layers and canvases in the same [i, j] order as the
                        // grid, so the target must hold LayerCount built layers.
                        _rprppContext.CopyImageToBuffer(target.Layers[i].Canvases[j].Output, _buffers[i, j]);
                    }
                }
            }
        }

        public IntPtr GetData(int canvasIndex, int layerIndex)
        {
            // Returns IntPtr.Zero instead of throwing when nothing is stored or an index is out of
            // range.
            if (_buffers == null || canvasIndex < 0 || canvasIndex >= CanvasCount ||
                layerIndex < 0 || layerIndex >= GetLayerCount(canvasIndex))
            {
                return IntPtr.Zero;
            }

            var m = _mappings[layerIndex, canvasIndex];

            // Mapping is lazy; for example, reading canvas 1 of layer 0 twice between stores maps
            // once and returns the same pointer.
            if (m == null)
            {
                m = _buffers[layerIndex, canvasIndex].Map(CanvasInfos[canvasIndex].Size);
                _mappings[layerIndex, canvasIndex] = m;
            }

            return m.Memory;
        }

        /// <summary>
        /// Every canvas has the same number of layers, so the index is not used.
        /// </summary>
        public int GetLayerCount(int canvasIndex) => LayerCount;

        public int GetBytesPerComponent(int canvasIndex) => CanvasInfos[canvasIndex].BytesPerComponent;

        public int GetComponentsPerPixel(int canvasIndex)  => CanvasInfos[canvasIndex].ComponentsPerPixel;

        public PixelFormats GetPixelFormat(int canvasIndex) => CanvasInfos[canvasIndex].PixelFormat;

        public SharpDX.Direct3D11.Texture2D GetGpuData(int canvasIndex, int layerIndex) => null;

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
