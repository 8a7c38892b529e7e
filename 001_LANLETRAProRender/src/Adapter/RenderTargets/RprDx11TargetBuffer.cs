/*
 * Copies the post-processed canvas images of a render target into DirectX 11 textures that are
 * shared through NT handles, so other device users can read them. StoreFromRenderTarget is the
 * entry point. Under the target's lock it compares the target's layer and canvas shape with the
 * cached one and records the new dimensions. When the shape changed it calls Rebuild to recreate
 * every texture and its RprPp image, then copies each canvas output into its texture. Consumers
 * fetch textures with GetGpuData and track keyed-mutex acquire values per slot, synchronising on
 * the object from GetMutexLockObject.
 */
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.GraphicsTools;
using LANLETRA.ProRender.RprPp;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.UDrive.Drawing.Interfaces;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using Format = SharpDX.DXGI.Format;

namespace LANLETRA.ProRender.Adapter.RenderTargets
{
    /// <summary>
    /// A render target buffer which exposes the render target canvases as shared DirectX 11 textures.
    /// </summary>
    class RprDx11TargetBuffer : Disposable, IRenderTargetBuffer
    {
        private readonly IDeviceManager _deviceManager;
        private readonly RprPpContext _rprppContext;
        /// <summary>
        /// Canvas descriptions copied from layer 0 of the last stored target; their count becomes
        /// CanvasCount.
        /// </summary>
        private readonly List<CanvasInfo> _canvasInfos = new List<CanvasInfo>();

        public int LayerCount { get; protected set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int CanvasCount { get; private set; }
        public bool IsHdr { get; private set; }

        /// <summary>
        /// These four arrays are indexed [layer, canvas], while the public methods take (canvas,
        /// layer) and swap the order. All four are created in Rebuild and cleared in FreeResources,
        /// so a null _rprppDx11Images means no GPU resources exist.
        /// </summary>
        private RprPpImage[,] _rprppDx11Images;
        /// <summary>
        /// Per-slot keyed-mutex acquire values; they restart at zero whenever Rebuild allocates a
        /// new array.
        /// </summary>
        private ulong[,] _mutexAcquires;
        private IntPtr[,] _sharedHandles;
        private Texture2D[,] _dx11Textures;

        /// <summary>
        /// Lock handed to consumers by GetMutexLockObject; it is separate from the render target's
        /// lock taken in StoreFromRenderTarget.
        /// </summary>
        private readonly object _lockObject = new object();

        public List<CanvasInfo> CanvasInfos => _canvasInfos;

        public RprDx11TargetBuffer(IDeviceManager deviceManager, RprPpContext rprppContext)
        {
            _deviceManager = deviceManager;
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
            if (_rprppDx11Images != null)
            {
                for (int layerIndex = 0; layerIndex < _rprppDx11Images.GetLength(0); layerIndex++)
                {
                    for (int canvasIndex = 0; canvasIndex < _rprppDx11Images.GetLength(1); canvasIndex++)
                    {
                        // Each slot releases its shared NT handle, then the RprPp image opened
                        // from it, then the texture.
                        NativeMethods.CloseNtHandle(_sharedHandles[layerIndex, canvasIndex]);
                        _rprppDx11Images[layerIndex, canvasIndex].Dispose();
                        _dx11Textures[layerIndex, canvasIndex].Dispose();
                    }
                }
                // Nulling the arrays marks the buffer as unallocated, which forces the next store
                // to rebuild.
                _mutexAcquires = null;
                _sharedHandles = null;
                _rprppDx11Images = null;
                _dx11Textures = null;
            }
        }

        /// <summary>
        /// Compares the cached state with layer 0 of the target and returns true on a different
        /// layer count, canvas count, or any canvas width, height or pixel format. It reads
        /// _canvasInfos, so it must run before StoreFromRenderTarget overwrites that list.
        /// </summary>
        private bool NeedToReinitOutData(RprRenderTarget target)
        {
            if (LayerCount != target.LayerCount)
            {
                return true;
            }

            if (_canvasInfos.Count != target.Layers[0].Canvases.Count)
            {
                return true;
            }

            for (int i = 0; i < _canvasInfos.Count; i++)
            {
                if (_canvasInfos[i].Width != target.Layers[0].Canvases[i].Info.Width ||
                    _canvasInfos[i].Height != target.Layers[0].Canvases[i].Info.Height ||
                    _canvasInfos[i].PixelFormat != target.Layers[0].Canvases[i].Info.PixelFormat)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuild the DirectX 11 share textures when the target width/height/pixel format changes.
        /// </summary>
        private void Rebuild()
        {
            // Reads LayerCount, CanvasCount, Width, Height and IsHdr, so the caller must set them
            // first; old resources are released before new ones are made.
            FreeResources();

            _mutexAcquires = new ulong[LayerCount, CanvasCount];
            _sharedHandles = new IntPtr[LayerCount, CanvasCount];
            _dx11Textures = new Texture2D[LayerCount, CanvasCount];
            _rprppDx11Images = new RprPpImage[LayerCount, CanvasCount];

            var session = _deviceManager.GetDeviceContextForTarget(null);
            for (int layerIndex = 0; layerIndex < LayerCount; layerIndex++)
            {
                for (int canvasIndex = 0; canvasIndex < CanvasCount; canvasIndex++)
                {
                    // A single-mip texture with no bind or CPU flags, opened across devices
                    // through an NT handle guarded by a keyed mutex. HDR uses 32-bit float RGBA,
                    // so 16 bytes per pixel and 33,177,600 bytes at 1920×1080; otherwise 8-bit
                    // normalised RGBA.
                    var description = new Texture2DDescription
                    {
                        ArraySize = 1,
                        BindFlags = 0,
                        CpuAccessFlags = 0,
                        Height = Height,
                        MipLevels = 1,
                        OptionFlags = ResourceOptionFlags.SharedKeyedmutex | ResourceOptionFlags.SharedNthandle,
                        SampleDescription = new SampleDescription(1, 0),
                        Usage = ResourceUsage.Default,
                        Width = Width,
                        Format = IsHdr ? Format.R32G32B32A32_Float : Format.R8G8B8A8_UNorm
                    };

                    var texture = new Texture2D(session.DeviceContext.Device, description);
                    IntPtr sharedHandle;
                    using (var dxgiResource = texture.QueryInterface<SharpDX.DXGI.Resource1>())
                    {
                        // The handle grants read and write access and stays open until
                        // FreeResources closes it.
                        sharedHandle = dxgiResource.CreateSharedHandle(null, SharedResourceFlags.Read | SharedResourceFlags.Write, null);
                    }

                    _dx11Textures[layerIndex, canvasIndex] = texture;
                    _sharedHandles[layerIndex, canvasIndex] = sharedHandle;
                    // The RprPp image is opened from the same shared handle with matching size and
                    // format, so copies into it land in the DirectX texture.
                    _rprppDx11Images[layerIndex, canvasIndex] = RprPpImage.CreateFromDx11Texture(_rprppContext, sharedHandle,
                        new RprPp.RprPp.ImageDescription { width = (uint)Width, height = (uint)Height, format = IsHdr ? RprPp.RprPp.ImageFormat.R32G32B32A32_SFLOAT : RprPp.RprPp.ImageFormat.R8G8B8A8_UNORM } );
                }
            }
        }

        #region IRenderTargetBuffer Implementation

        public void StoreFromRenderTarget(IRenderTarget renderTarget)
        {
            var target = renderTarget as RprRenderTarget;

            lock (target.Lock)
            {
                // This shape check is only a gate; reallocation is decided by the per-canvas
                // comparison or by the buffer being unallocated.
                if (_rprppDx11Images == null || target.LayerCount != LayerCount ||
                    target.Width != Width || target.Height != Height || target.CanvasCount != CanvasCount ||
                    target.IsHdr != IsHdr)
                {
                    bool needReallocOutData = NeedToReinitOutData(target);

                    // Dimensions are cached even when no rebuild follows, so the next call
                    // compares against them.
                    _canvasInfos.Clear();
                    _canvasInfos.AddRange(target.Layers[0].Canvases.Select(c => c.Info));
                    CanvasCount = _canvasInfos.Count;
                    LayerCount = target.LayerCount;
                    Width = target.Width;
                    Height = target.Height;
                    IsHdr = target.IsHdr;

                    if (needReallocOutData || _rprppDx11Images == null)
                    {
                        Rebuild();
                    }
                }

                for (int canvasIndex = 0; canvasIndex < CanvasCount; canvasIndex++)
                {
                    // GetLayerCount returns LayerCount for every canvas, so 2 layers and 3
                    // canvases give 6 copies.
                    for (int layerIndex = 0; layerIndex < GetLayerCount(canvasIndex); layerIndex++)
                    {
                        _rprppContext.CopyImage(target.Layers[layerIndex].Canvases[canvasIndex].Output, _rprppDx11Images[layerIndex, canvasIndex]);
                    }
                }
            }
        }

        public IntPtr GetData(int canvasIndex, int layerIndex)
        {
            return IntPtr.Zero;
        }

        public Texture2D GetGpuData(int canvasIndex, int layerIndex)
        {
            // Returns null when nothing is allocated or either index is outside its range.
            if (_rprppDx11Images == null || canvasIndex < 0 || canvasIndex >= CanvasCount || layerIndex < 0 ||
                layerIndex >= GetLayerCount(canvasIndex))
            {
                return null;
            }
            
            return _dx11Textures[layerIndex, canvasIndex];
        }

        public int GetLayerCount(int canvasIndex)
        {
            return LayerCount;
        }

        public int GetBytesPerComponent(int canvasIndex)
        {
            return _canvasInfos[canvasIndex].BytesPerComponent;
        }

        public int GetComponentsPerPixel(int canvasIndex)
        {
            return _canvasInfos[canvasIndex].ComponentsPerPixel;
        }

        public PixelFormats GetPixelFormat(int canvasIndex)
        {
            return _canvasInfos[canvasIndex].PixelFormat;
        }

        public ulong GetMutexAcquire(int canvasIndex, int layerIndex)
        {
            // Valid only after a store has allocated the arrays.
            return _mutexAcquires[layerIndex, canvasIndex];
        }

        public object GetMutexLockObject()
        {
            return _lockObject;
        }

        public void SetMutexAcquire(ulong acquire, int canvasIndex, int layerIndex)
        {
            _mutexAcquires[layerIndex, canvasIndex] = acquire;
        }

        #endregion
    }

    class CanvasInfo
    {
        public int BytesPerComponent { get; }
        public int ComponentsPerPixel { get; }
        public PixelFormats PixelFormat { get; }
        public int Width { get; }
        public int Height { get; }
        public long RowPitch { get; }
        public long Size { get; }
        public RprPp.RprPp.ImageDescription RprPpDescription { get; }

        public CanvasInfo(int width, int height, bool isHdr)
        {
            Width = width;
            Height = height;
            BytesPerComponent = isHdr ? 4 : 1;
            ComponentsPerPixel = 4;
            PixelFormat = isHdr ? PixelFormats.RgbaHalfFloat : PixelFormats.Rgba8;
            // RowPitch is width × bytes per component × 4: a 1920-wide HDR canvas gives 1920 × 4 ×
            // 4 = 30720 bytes, an 8-bit one 7680. Size multiplies that by the height.
            RowPitch = Width * BytesPerComponent * ComponentsPerPixel;
            Size = RowPitch * Height;
            RprPpDescription = new RprPp.RprPp.ImageDescription
            {
                width = (uint)Width, height = (uint)Height,
                format = isHdr ? RprPp.RprPp.ImageFormat.R32G32B32A32_SFLOAT : RprPp.RprPp.ImageFormat.R8G8B8A8_UNORM
            };
        }
    }
}
