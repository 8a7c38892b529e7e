/*
 * Copies rendered image layers out of a StellarVizRenderTarget's shared buffers into unmanaged
 * host memory, exposed through GetData as one block per canvas, layer and downscale level. Each
 * store first validates the target, then SetStats reallocates the six-level block set whenever the
 * target's size, canvases or layer count change, and picks the downscale level to read. Tiles
 * rendered with region offsets are read into a temporary block and copied row by row into a
 * cleared destination. Otherwise the shared buffer is read straight into the destination.
 * FreeBuffer releases every block, both on Dispose and from the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Raytrace.Stellar.Adapter.Extensions;
using SharpDX.Direct3D11;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer
{
    public class StellarVizRenderTargetBuffer : IRenderTargetBuffer, IRenderTargetData, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger("Stellar");
        private int _fullWidth;
        private int _fullHeight;

        private bool disposedValue;
        private int _height;
        /// <summary>
        /// Indexed [canvas][layer][downscale level - 1]; each innermost array holds six unmanaged
        /// blocks, for levels 1 through 6.
        /// </summary>
        private IntPtr[][][] _data;
        private int _layerCount;

        public int Width { get; private set; }

        /// <summary>
        /// The backing field stores the height of all layers stacked, set in SetStats; the getter
        /// divides by the layer count. For example, 1080 rows at downscale 2 with 3 layers give
        /// _height 1620 and Height 540. With no layers, Height is 0.
        /// </summary>
        public int Height
        {
            get => _layerCount == 0 ? 0 : _height / _layerCount;
            private set => _height = value;
        }

        /// <summary>
        /// Reports at least 1 even before any store, when Canvases is still null.
        /// </summary>
        public int CanvasCount => Math.Max(1, Canvases?.Count() ?? 0);

        public IEnumerable<RenderLayers> Canvases { get; private set; }

        /// <summary>
        /// Every canvas has the same layer count, so canvasIndex is not used.
        /// </summary>
        public int GetLayerCount(int canvasIndex)
        {
            return _layerCount;
        }
        public int GetComponentsPerPixel(int canvasIndex)
        {
            return GetPixelFormat(canvasIndex).GetChannelCount();
        }

        public int GetBytesPerComponent(int canvasIndex)
        {
            return GetPixelFormat(canvasIndex).GetByteCountPerChannel();
        }

        public PixelFormats GetPixelFormat(int canvasIndex)
        {
            return Canvases.ElementAt(canvasIndex).ToPixelFormat(IsHdr);
        }

        public bool IsHdr { get; set; }

        /// <summary>
        /// Returns the block for the downscale level chosen by the last SetStats, or IntPtr.Zero
        /// before the first successful store.
        /// </summary>
        public nint GetData(int canvasIndex, int layerIndex) =>
            _data == null ? IntPtr.Zero : _data[canvasIndex][layerIndex][_downscaleLevel - 1];

        public Texture2D GetGpuData(int canvasIndex, int layerIndex) => null;

        public ulong GetMutexAcquire(int canvasIndex, int layerIndex) => throw new NotImplementedException();
        public object GetMutexLockObject() => throw new NotImplementedException();

        public void SetMutexAcquire(ulong acquire, int canvasIndex, int layerIndex) => throw new NotImplementedException();

        private int _downscaleLevel = 1;
        /// <summary>
        /// One entry per downscale level, holding the last seen buffer version; -1 means none has
        /// been seen yet.
        /// </summary>
        private int[] _bufVersion = [-1, -1, -1, -1, -1, -1];

        public unsafe void StoreFromRenderTarget(IRenderTarget renderTarget)
        {
            log.Debug("StoreFromRenderTarget");
            var stellarRT = renderTarget as StellarVizRenderTarget;
            // Validation runs before anything is copied. A None canvas (0), a missing shared
            // buffer or a buffer with version 0 or below ends the call with the existing data left
            // as it was. Each canvas is checked using layer 0's count.
            for (var canvas = 0; canvas < stellarRT!.CanvasCount; canvas++)
            {
                if (stellarRT.Canvas(canvas) == 0)
                {
                    log.Info("StoreFromRenderTarget attempted to read from RenderLayers.None");
                    return;
                }

                for (var layer = 0; layer < stellarRT.GetLayerCount(0); layer++)
                {
                    if (stellarRT.StellarSharedBuffer(stellarRT.Canvas(canvas), layer) == null)
                    {
                        log.Warn("StoreFromRenderTarget attempted to read null Stellar shared image buffer");
                        return;
                    }

                    if (stellarRT.StellarSharedBuffer(stellarRT.Canvas(canvas), layer).Version() <= 0)
                    {
                        log.Warn("StoreFromRenderTarget attempted to read Stellar shared image buffer with Version() <= 0");
                        return;
                    }
                }
            }

            SetStats(stellarRT);

            var hasTileOffsets = !stellarRT.RenderRegionOffsets.Equals((0, 0, 0, 0));
            var strideWidth = Width;
            var strideHeight = Height;
            // With offsets, the source tile is wider and taller than the destination by both
            // margins plus one. For example, Width 100 with Left 10 and Right 20 gives a source
            // row of 131 pixels.
            if (hasTileOffsets)
            {
                // Need to stride the destination image if the tile doesn't start at (0,0)
                // Position the tile at the left edge (to minimize memory size) so that only need row offsets to correctly position image on host
                strideWidth += stellarRT.RenderRegionOffsets.Right + stellarRT.RenderRegionOffsets.Left + 1;
                strideHeight += stellarRT.RenderRegionOffsets.Top + stellarRT.RenderRegionOffsets.Bottom + 1;
            }

            for (var idx = 0; idx < CanvasCount; idx++)
            {
                var bytesPerPixel = GetComponentsPerPixel(idx) * GetBytesPerComponent(idx);
                // Stride is the bytes per row that we want.
                // If the image didn't start at a relative 0,0 then we do need to stride since the root layer isn't known.
                var stride = strideWidth * bytesPerPixel;
                var memSize = stride * strideHeight;
                // memLayer is the byte length of one destination row, and strideLeft is the Left
                // margin in bytes, e.g. 16 bytes per pixel times 10 gives 160.
                var memLayer = (long)bytesPerPixel * Width;
                var strideLeft = (long)bytesPerPixel * stellarRT.RenderRegionOffsets.Left;
                // Temporary unmanaged block that receives the padded tile; it is freed once per
                // canvas, after all layers of that canvas are copied.
                var memLayered = Marshal.AllocHGlobal(memSize);
                var memArray = new byte[memSize];
                for (var i = 0; i < _layerCount; i++)
                {
                    if (hasTileOffsets)
                    {
                        stellarRT.StellarSharedBufferAtDownscale(_downscaleLevel, stellarRT.Canvas(idx), i).Read((sbyte*)memLayered);
                        log.Debug("Post Read");
                        Marshal.Copy(memLayered, memArray, 0, memSize);
                        var imagePtr = _data[idx][i][_downscaleLevel - 1].ToInt64();
                        var memset = (byte*)imagePtr;
                        long imageSizeToClear = Height;
                        imageSizeToClear *= memLayer;
                        // Zeroes the whole destination at the current level (Height rows of
                        // memLayer bytes) so that areas outside the tile hold no leftover data
                        // from earlier frames.
                        Unsafe.InitBlockUnaligned(memset, 0, (uint)imageSizeToClear);
                        for (var rowIdx = 0; rowIdx < strideHeight; rowIdx++)
                        {
                            imagePtr = _data[idx][i][_downscaleLevel - 1].ToInt64();
                            // Source row rowIdx goes to destination row rowIdx - Bottom, moved
                            // back by the Left margin. Source column Left therefore lands at
                            // destination column 0; for example, with Bottom 5 the sixth source
                            // row starts at destination row 0, 160 bytes earlier.
                            var imageRowOffsetInBytesToCopyRowTo = (rowIdx - stellarRT.RenderRegionOffsets.Bottom) * memLayer - strideLeft;
                            var imageRowToCopyTo = new IntPtr(imagePtr + imageRowOffsetInBytesToCopyRowTo);
                            Marshal.Copy(memArray, stride * rowIdx, imageRowToCopyTo, stride);
                        }
                    }
                    else
                    {
                        // Without offsets, the source and destination layouts match, so the buffer
                        // at the chosen downscale level is read directly into the destination
                        // block.
                        stellarRT.StellarSharedBufferAtDownscale(_downscaleLevel, stellarRT.Canvas(idx), i).Read((sbyte*)_data[idx][i][_downscaleLevel - 1]);
                        log.Debug("Post Read");
                    }
                }
                Marshal.FreeHGlobal(memLayered);
            }
        }

        /// <summary>
        /// Stores a single canvas and layer. As in the overload above, SetStats runs after the
        /// validity checks. It reads StellarSharedBuffer rather than the buffer for a particular
        /// downscale level.
        /// </summary>
        public unsafe void StoreFromRenderTarget(IRenderTarget renderTarget, int canvasIndex, int layerIndex)
        {
            log.Debug("StoreFromRenderTarget");
            var stellarRT = renderTarget as StellarVizRenderTarget;

            if (stellarRT.Canvas(canvasIndex) == 0)
            {
                log.InfoFormat("StoreFromRenderTarget({0}, {1}) attempted to read from RenderLayers.None", canvasIndex, layerIndex);
                return;
            }

            if (stellarRT.StellarSharedBuffer(stellarRT.Canvas(canvasIndex), layerIndex) == null)
            {
                log.WarnFormat("StoreFromRenderTarget({0}, {1}) attempted to read null Stellar shared image buffer", canvasIndex, layerIndex);
                return;
            }

            if (stellarRT.StellarSharedBuffer(stellarRT.Canvas(canvasIndex), layerIndex).Version() <= 0)
            {
                log.WarnFormat("StoreFromRenderTarget({0}, {1}) attempted to read Stellar shared image buffer with Version() <= 0",
                               canvasIndex, layerIndex);
                return;
            }

            SetStats(stellarRT);

            // The offset handling and row placement are the same as in the all-canvas overload,
            // using only the requested canvas and layer.
            var hasTileOffsets = !stellarRT.RenderRegionOffsets.Equals((0, 0, 0, 0));
            var strideWidth = Width;
            var strideHeight = Height;
            if (hasTileOffsets)
            {
                // Need to stride the destination image if the tile doesn't start at (0,0)
                // Position the tile at the left edge (to minimize memory size) so that only need row offsets to correctly position image on host
                strideWidth += stellarRT.RenderRegionOffsets.Right + stellarRT.RenderRegionOffsets.Left + 1;
                strideHeight += stellarRT.RenderRegionOffsets.Top + stellarRT.RenderRegionOffsets.Bottom + 1;
            }

            var bytesPerPixel = GetComponentsPerPixel(canvasIndex) * GetBytesPerComponent(canvasIndex);
            // Stride is the bytes per row that we want.
            // If the image didn't start at a relative 0,0 then we do need to stride since the root layer isn't known.
            var stride = strideWidth * bytesPerPixel;
            var memSize = stride * strideHeight;
            var memLayer = (long)bytesPerPixel * Width;
            var strideLeft = (long)bytesPerPixel * stellarRT.RenderRegionOffsets.Left;
            var memLayered = Marshal.AllocHGlobal(memSize);
            var memArray = new byte[memSize];
            // The tile is staged in memLayered and then in memArray before the row copies. The
            // destination for the current downscale level is cleared first, so only the tile area
            // holds new pixels.
            if (hasTileOffsets)
            {
                stellarRT.StellarSharedBuffer(stellarRT.Canvas(canvasIndex), layerIndex).Read((sbyte*)memLayered);
                log.Debug("Post Read");
                Marshal.Copy(memLayered, memArray, 0, memSize);
                var imagePtr = _data[canvasIndex][layerIndex][_downscaleLevel - 1].ToInt64();
                var memset = (byte*)imagePtr;
                long imageSizeToClear = Height;
                imageSizeToClear *= memLayer;
                Unsafe.InitBlockUnaligned(memset, 0, (uint)imageSizeToClear);
                for (var rowIdx = 0; rowIdx < strideHeight; rowIdx++)
                {
                    imagePtr = _data[canvasIndex][layerIndex][_downscaleLevel - 1].ToInt64();
                    var imageOffsetInBytesToCopyTileTo = (rowIdx - stellarRT.RenderRegionOffsets.Bottom) * memLayer - strideLeft;
                    var imageToCopyTileTo = new IntPtr(imagePtr + imageOffsetInBytesToCopyTileTo);
                    Marshal.Copy(memArray, stride * rowIdx, imageToCopyTileTo, stride);
                }
            }
            else
            {
                stellarRT.StellarSharedBuffer(stellarRT.Canvas(canvasIndex), layerIndex).Read((sbyte*)_data[canvasIndex][layerIndex][_downscaleLevel - 1]);
                log.Debug("Post Read");
            }
            // The temporary block is freed on both paths; it is allocated even when there are no
            // offsets.
            Marshal.FreeHGlobal(memLayered);
        }

        /// <summary>
        /// Releases only unmanaged blocks, so the same path serves Dispose and the finalizer. The
        /// disposedValue flag makes later calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                 FreeBuffer();
                 disposedValue = true;
            }
        }

        /// <summary>  
        /// Dispose the render target buffer.  
        /// </summary>  
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method  
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~StellarVizRenderTargetBuffer()
        {
            Dispose(false);
        }

        private void SetStats(StellarVizRenderTarget target)
        {
            // Reallocation happens on the first store or when any of dimensions, canvas count,
            // canvas sequence or layer count differ from the target; otherwise the existing blocks
            // are reused.
            if (_data == null || _fullWidth != target.Width || _fullHeight != target.Height ||
                CanvasCount != target.CanvasCount || !Canvases.SequenceEqual(target.Canvases) ||
                _layerCount != target.GetLayerCount(0))
            {
                _layerCount = target.GetLayerCount(0);
                _fullWidth = target.Width;
                _fullHeight = target.Height;
                // A copy is kept so that later changes to the target's sequence cannot change what
                // the next comparison sees.
                Canvases = target.Canvases.ToList(); // Make a copy
                IsHdr = target.IsHdr;

                FreeBuffer();
                _data = new IntPtr[CanvasCount][][];
                for (var i = 0; i < CanvasCount; i++)
                {
                    _data[i] = new IntPtr[_layerCount][];
                    for (var j = 0; j < _layerCount; j++)
                    {
                        // Jagged array, one for every downscale image level
                        _data[i][j] = new IntPtr[6];
                        for (var k = 1; k <= 6; k++)
                        {
                            // Level k holds width times height divided by k squared pixels. For
                            // example, 1920x1080 at k=2 gives 518400 pixels, which is 8294400
                            // bytes at 16 bytes per pixel.
                            var bufSize = (long)((target.Width * target.Height) / Math.Pow(k, 2)) *
                                          (GetComponentsPerPixel(i) * GetBytesPerComponent(i));
                            _data[i][j][k - 1] = Marshal.AllocHGlobal(new IntPtr(bufSize));
                        }
                    }
                }
                // Resetting to -1 makes any positive version at a level count as new content after
                // reallocation.
                _bufVersion = new int[] {-1, -1, -1, -1, -1, -1};
            }

            var prevDownscaleLevel = _downscaleLevel;
            _downscaleLevel = target.Descaling;
            StellarSharedBuffer stellarBuf =
                target.StellarSharedBufferAtDownscale(_downscaleLevel, target.Canvas(target.ActiveCanvasIndex), 0);
            // A change of downscale level takes effect only if the active canvas's layer-0 buffer
            // at the new level has a version newer than the one last recorded. Otherwise the
            // previous level is kept, so readers keep getting the last fresh image.
            if (prevDownscaleLevel != _downscaleLevel && stellarBuf.Version() <= _bufVersion[_downscaleLevel - 1])
            {
                _downscaleLevel = prevDownscaleLevel;
            }

            // Records the current version of all six levels so that the next call can tell whether
            // the requested level has been updated since.
            for (int i = 1; i <= 6; i++)
            {
                stellarBuf = target.StellarSharedBufferAtDownscale(i, target.Canvas(target.ActiveCanvasIndex), 0);
                _bufVersion[i - 1] = stellarBuf.Version(); // Track downscale image versions, only update (& thus copy out) if changed
            }

            Width = target.Width / _downscaleLevel;
            // Stores the stacked height; the Height getter divides it back by _layerCount.
            Height = target.Height / _downscaleLevel * _layerCount;
        }

        private void FreeBuffer()
        {
            // Nulling every pointer and array makes a second call a no-op, which matters because
            // both SetStats and Dispose call this.
            if (_data == null) return;
            for (int i = 0; i < _data.Length; i++)    // Canvas
            {
                for (int j = 0; j < _data[i].Length; j++)    // Layer count
                {
                    for (int k = 0; k < _data[i][j].Length; k++) // downscale level
                    {
                        if (_data[i][j][k] != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(_data[i][j][k]);
                        }
                        _data[i][j][k] = IntPtr.Zero;
                    }

                    _data[i][j] = null;
                }

                _data[i] = null;
            }

            _data = null;
        }
    }
}
