/*
 * Exposes one canvas and layer of a copied render target buffer as a Direct3D 11 texture that a
 * pixel shader can sample. BuildTexture creates the texture, or recreates it when the buffer size
 * or GPU format changes, while holding a lock on the buffer. UpdateTextureData then fills it in
 * one of two ways: it maps a dynamic BGRA texture and writes CPU pixel data into it, or it copies
 * a shared GPU texture guarded by a keyed mutex. For R32G32B32A32 float sources it also reads the
 * copy back to compute DepthMin and DepthRange. SetTargetFrameCount sets the frame that
 * IsUsableTexture waits for, and ActivateTexture binds a view and a sampler.
 */
namespace Daldarix.Raytrace.Drawing.Viewer.Drawing
{
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Graphics.Direct3DWrapper;
    using Daldarix.Common.Interfaces.Draw;
    using Daldarix.Common.Interfaces.Framework;
    using Daldarix.Common.Interfaces.Raytrace;
    using Daldarix.UDrive.Drawing.Interfaces;
    using Daldarix.UDrive.Drawing.Low;
    using SharpDX;
    using SharpDX.Direct3D11;
    using SharpDX.DXGI;
    using SharpDX.Mathematics.Interop;
    using System;
    using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
    using Color4 = Daldarix.Common.Base.Types.Color4;
    using Format = SharpDX.DXGI.Format;

    public class RenderTargetTextureAssetUsage : ITextureUsage, IDisposable
    {
        /// <summary>
        /// Supplies the buffer and its FrameCount. The RenderTargetBuffer object is also the lock
        /// that BuildTexture and UpdateTextureData share.
        /// </summary>
        private readonly ICopiedRenderTargetProvider targetProvider;

        /// <summary>
        /// Passed to every buffer query. It also selects the pixel format, components per pixel and
        /// bytes per component used in UpdateTextureData.
        /// </summary>
        private readonly int canvasIndex;

        private readonly int layerIndex;

        /// <summary>
        /// A null texture means the next BuildTexture must create one. It is nulled on a size or
        /// format change, on device lost or disposing, and in Dispose.
        /// </summary>
        private Texture2D texture;

        /// <summary>
        /// Created lazily in ActivateTexture and released whenever the texture is released, so it
        /// never outlives the texture it views.
        /// </summary>
        private ShaderResourceView textureView;

        private bool _disposed;

        private TextureOperations texOps = new TextureOperations();

        private TextureSettings texSet = new TextureSettings();

        /// <summary>
        /// Starts at 1x1 so ResolutionSpread yields finite values before the first build. After a
        /// build it holds the unpadded buffer size, not the padded texture size.
        /// </summary>
        private Int2 lastResolution = new Int2(1, 1);

        /// <summary>
        /// -1 means nothing has been uploaded yet. It is set to the provider's FrameCount after
        /// each successful upload and compared with targetFrameCount and FrameCount.
        /// </summary>
        private int lastFrameCount = -1;

        /// <summary>
        /// Starts equal to lastFrameCount, so IsUsableTexture only needs a texture until
        /// SetTargetFrameCount raises the target.
        /// </summary>
        private int targetFrameCount = -1;

        /// <summary>
        /// Stays -1 on the CPU upload path. The GPU path sets it to the buffer's PixelFormats value
        /// for the canvas.
        /// </summary>
        public int PixelFormat { get; private set; } = -1;

        public RenderTargetTextureAssetUsage(
            ICopiedRenderTargetProvider targetProvider,
            int canvasIndex,
            int layerIndex)
        {
            this.targetProvider = targetProvider;
            this.canvasIndex = canvasIndex;
            this.layerIndex = layerIndex;

            // FlipRB true matches the BGRA dynamic texture of the CPU path. BuildTexture sets it
            // false when it copies a GPU texture.
            this.texOps.FlipRB = true;
            // These TileT and ShiftT values suit a texture exactly the buffer's size. BuildTexture
            // overwrites TileS, TileT and ShiftT when it pads to power-of-two sizes.
            this.texOps.TileT = -1f;
            this.texOps.ShiftT = 1f;
            this.texSet.AddressU = TextureAddress.Clamp;
            this.texSet.AddressV = TextureAddress.Clamp;
            this.texSet.BorderColor = Color4.Black;
            this.texSet.Filter = TextureFilter.MinMagMipLinear;
            this.texSet.MipBias = -1f;

            this.texOps.EnableTransparencyFromAlpha = true;
            this.texOps.EnableTextureModulation = true;
        }

        public Int2 Resolution
        {
            get
            {
                return this.lastResolution;
            }
        }

        public Float4 ResolutionSpread
        {
            get
            {
                Int2 res = this.Resolution;
                // Gives half a texel and one texel in UV units. For example, 800x600 gives
                // (0.000625, 0.000833, 0.00125, 0.001667).
                return new Float4(0.5f / res.x, 0.5f / res.y, 1f / res.x, 1f / res.y);
            }
        }

        public int CurrentFrameCount
        {
            get
            {
                return this.lastFrameCount;
            }
        }

        public TextureOperations TextureOperations
        {
            get
            {
                return this.texOps;
            }
        }

        public TextureSettings TextureSettings
        {
            get
            {
                return this.texSet;
            }
        }

        public float DepthRange { get; private set; }

        public float DepthMin { get; private set; }

        public bool IsInitialized()
        {
            // True once the provider has reported at least one frame.
            return this.targetProvider.FrameCount > 0;
        }

        public bool IsUsableTexture()
        {
            // Needs a texture and an upload that has reached the frame recorded by
            // SetTargetFrameCount. With a target of 5 and lastFrameCount of -1, this returns
            // false.
            return this.texture != null && this.lastFrameCount >= this.targetFrameCount;
        }

        public bool BufferIsInitialized()
        {
            return this.targetProvider.RenderTargetBuffer.Width > 0;
        }

        private bool IsBgrTexturesSupported(IDeviceContext deviceContext)
        {
            FormatSupport fs = deviceContext.Device.CheckFormatSupport(Format.B8G8R8A8_UNorm);
            FormatSupport type = FormatSupport.Texture2D | FormatSupport.ShaderSample;
            // Both Texture2D and ShaderSample support must be present; one flag alone is not
            // enough.
            return (fs & type) == type;
        }

        public void BuildTexture(IDeviceContext deviceContext)
        {
            // Monitor locks are reentrant, so the nested lock on the same buffer inside
            // UpdateTextureData does not block this thread.
            lock (this.targetProvider.RenderTargetBuffer)
            {
                Texture2D gpuTexture = this.targetProvider.RenderTargetBuffer.GetGpuData(this.canvasIndex, this.layerIndex);

                if (this.texture != null)
                {
                    // A GPU format mismatch only counts when a GPU texture exists; a null
                    // gpuTexture leaves the format check out.
                    if (this.lastResolution.x != this.targetProvider.RenderTargetBuffer.Width ||
                        this.lastResolution.y != this.targetProvider.RenderTargetBuffer.Height ||
                        (gpuTexture != null && this.texture.Description.Format != gpuTexture.Description.Format))
                    {
                        this.texture.Dispose();
                        this.texture = null;

                        if (this.textureView != null)
                        {
                            this.textureView.Dispose();
                        }

                        this.textureView = null;

                        // Unsubscribing here keeps the subscription in the creation branch below
                        // from adding the handler a second time for this texture.
                        deviceContext.DeviceLostEvent -= this.deviceContext_DeviceLostEvent;
                        deviceContext.DeviceDisposingEvent -= this.deviceContext_DeviceLostEvent;
                    }
                }

                // Negative sizes leave the texture unbuilt. A size of zero passes on to creation.
                if (this.targetProvider.RenderTargetBuffer.Width < 0 ||
                    this.targetProvider.RenderTargetBuffer.Height < 0)
                {
                    return;
                }

                if (this.texture == null)
                {
                    int mipcount = 1;
                    int width = this.targetProvider.RenderTargetBuffer.Width;
                    int height = this.targetProvider.RenderTargetBuffer.Height;

                    // Pads each side to twice the rounded-down power of two and rescales the
                    // texture coordinates to match. For 800x600: 512*2 = 1024 by 1024, TileS =
                    // 800/1024 = 0.78125, TileT = -600/1024 = -0.586, ShiftT = 600/1024 = 0.586.
                    if (deviceContext.GlobalDrawingSettings.ForcePow2Textures)
                    {
                        width = BasicMath.CalcClosestPowerOfTwoRoundDown(width) * 2;
                        height = BasicMath.CalcClosestPowerOfTwoRoundDown(height) * 2;
                        this.TextureOperations.TileS = (float)this.targetProvider.RenderTargetBuffer.Width / (float)width;
                        this.TextureOperations.TileT = -(float)this.targetProvider.RenderTargetBuffer.Height / (float)height;
                        this.TextureOperations.ShiftT = 1f / ((float)height / (float)this.targetProvider.RenderTargetBuffer.Height);
                    }

                    // Dynamic usage with CPU write access lets UpdateTextureData map the texture
                    // with WriteDiscard. The single mip level is all it fills.
                    Texture2DDescription descr = new Texture2DDescription
                    {
                        ArraySize = 1,
                        BindFlags = BindFlags.ShaderResource,
                        CpuAccessFlags = CpuAccessFlags.Write,
                        Height = height,
                        MipLevels = mipcount,
                        OptionFlags = ResourceOptionFlags.None,
                        SampleDescription = new SampleDescription(1, 0),
                        Usage = ResourceUsage.Dynamic,
                        Width = width,
                        Format = Format.B8G8R8A8_UNorm
                    };

                    // Without a GPU source, the texture keeps the dynamic BGRA description, and
                    // the CPU-write flag later steers UpdateTextureData to the mapping path.
                    if (gpuTexture == null)
                    {
                        this.texture = new Texture2D(deviceContext.Device, descr);
                        this.TextureOperations.FlipRB = true;
                    }
                    else
                    {
                        // A default-usage texture in the source's format is the target of the
                        // CopyResource call in UpdateTextureData, which needs matching resource
                        // types.
                        descr.Usage = ResourceUsage.Default;
                        descr.CpuAccessFlags = CpuAccessFlags.None;
                        descr.Format = gpuTexture.Description.Format;
                        this.texture = new Texture2D(deviceContext.Device, descr);
                        this.TextureOperations.FlipRB = false;
                    }

                    this.lastResolution = new Int2(this.targetProvider.RenderTargetBuffer.Width, this.targetProvider.RenderTargetBuffer.Height);

                    // Device lost and device disposing share one handler, and both drop the
                    // texture.
                    deviceContext.DeviceLostEvent += this.deviceContext_DeviceLostEvent;
                    deviceContext.DeviceDisposingEvent += this.deviceContext_DeviceLostEvent;

                    // The initial fill runs immediately. Afterwards, the branch below refills only
                    // when the provider has a newer frame than the last upload.
                    this.UpdateTextureData(deviceContext);
                }
                else if (this.lastFrameCount < this.targetProvider.FrameCount)
                {
                    this.UpdateTextureData(deviceContext);
                }
            }
        }

        /// <summary>
        /// Releases the texture and view and nulls both, so the next BuildTexture creates a fresh
        /// texture on the current device.
        /// </summary>
        private void deviceContext_DeviceLostEvent(object sender, EventArgs e)
        {
            if (this.texture != null)
            {
                this.texture.Dispose();
            }

            this.texture = null;

            if (this.textureView != null)
            {
                this.textureView.Dispose();
            }

            this.textureView = null;
        }

        public void SetTargetFrameCount()
        {
            // With no provider, the target stays unchanged.
            if (this.targetProvider == null)
            {
                return;
            }

            this.targetFrameCount = this.targetProvider.FrameCount;

            // After a resize, the reset to -1 makes IsUsableTexture false until a new upload
            // reaches the target.
            if (this.lastResolution.x != this.targetProvider.RenderTargetBuffer.Width ||
                this.lastResolution.y != this.targetProvider.RenderTargetBuffer.Height)
            {
                this.lastFrameCount = -1;
            }
        }

        private unsafe void UpdateTextureData(IDeviceContext deviceContext)
        {
            // Only the texture created without a GPU source has CPU write access, so this flag
            // picks the upload path.
            if (this.texture.Description.CpuAccessFlags.HasFlag(CpuAccessFlags.Write))
            {
                lock (this.targetProvider.RenderTargetBuffer)
                {
                    int height = this.targetProvider.RenderTargetBuffer.Height;
                    int width = this.targetProvider.RenderTargetBuffer.Width;
                    int componentsPerPixel = this.targetProvider.RenderTargetBuffer.GetComponentsPerPixel(this.canvasIndex);
                    int bytesPerComponent = this.targetProvider.RenderTargetBuffer.GetBytesPerComponent(this.canvasIndex);
                    PixelFormats format = this.targetProvider.RenderTargetBuffer.GetPixelFormat(this.canvasIndex);

                    this.PixelFormat = -1;

                    // A zero pointer means no data is mapped or written for this update.
                    IntPtr data = this.targetProvider.RenderTargetBuffer.GetData(this.canvasIndex, this.layerIndex);

                    if (data != IntPtr.Zero)
                    {
                        DataBox box = deviceContext.ImmediateContext.MapSubresource(this.texture, 0, 0, MapMode.WriteDiscard, SharpDX.Direct3D11.MapFlags.None, out var stream);
                        // Converts the buffer's pixels from its format, component count and
                        // component size into the mapped texture rows.
                        TextureConstructionUtils.ConstructTexture(data, format, width, height, componentsPerPixel, bytesPerComponent, box, stream);
                    }
                }

                deviceContext.ImmediateContext.UnmapSubresource(this.texture, 0);
                // Marks the provider's current frame as uploaded. BuildTexture then skips the
                // update until FrameCount grows.
                this.lastFrameCount = this.targetProvider.FrameCount;
            }
            else
            {
                lock (this.targetProvider.RenderTargetBuffer)
                {
                    Texture2D srcTexture = this.targetProvider.RenderTargetBuffer.GetGpuData(this.canvasIndex, this.layerIndex);

                    this.PixelFormat = (int)this.targetProvider.RenderTargetBuffer.GetPixelFormat(this.canvasIndex);

                    // A second lock on the buffer's mutex-lock object serializes the read, use and
                    // store of the keyed-mutex key.
                    lock (this.targetProvider.RenderTargetBuffer.GetMutexLockObject())
                    {
                        // The key is stored per canvas and layer. Acquire waits up to 100 ms for
                        // it; on a timeout the copy is skipped and lastFrameCount stays as it was,
                        // so the next BuildTexture tries again.
                        long key = (long)this.targetProvider.RenderTargetBuffer.GetMutexAcquire(this.canvasIndex, this.layerIndex);
                        using (KeyedMutex mutex = srcTexture.QueryInterface<KeyedMutex>())

                        if (mutex.Acquire(key, 100) == SharpDX.Result.Ok)
                        {
                            try
                            {
                                deviceContext.ImmediateContext.CopyResource(srcTexture, this.texture);
                            }
                            finally
                            {
                                // The mutex is released with the next key, which is stored back in
                                // the buffer. For example, acquiring with 4 releases with 5 and
                                // stores 5 for the next acquire.
                                key++;
                                mutex.Release(key);
                                this.targetProvider.RenderTargetBuffer.SetMutexAcquire((ulong)key, this.canvasIndex, this.layerIndex);
                            }
                            this.lastFrameCount = this.targetProvider.FrameCount;

                            // Only float RGBA sources get the depth readback, because the loop
                            // reads 32-bit floats.
                            if (this.PixelFormat == (int)PixelFormats.R32G32B32A32_Float)
                            {
                                // A default-usage texture cannot be mapped for reading, so the
                                // data is copied into a CPU-readable staging texture of the same
                                // size and format.
                                Texture2DDescription descr = new Texture2DDescription
                                {
                                    ArraySize = 1,
                                    BindFlags = BindFlags.None,
                                    CpuAccessFlags = CpuAccessFlags.Read,
                                    MipLevels = 1,
                                    OptionFlags = ResourceOptionFlags.None,
                                    Usage = ResourceUsage.Staging,
                                    SampleDescription = new SampleDescription(1, 0),
                                    Format = this.texture.Description.Format,
                                    Height = this.texture.Description.Height,
                                    Width = this.texture.Description.Width
                                };

                                using (Texture2D stagingTexture = new Texture2D(deviceContext.Device, descr))
                                {
                                    deviceContext.ImmediateContext.CopyResource(this.texture, stagingTexture);
                                    DataBox box = deviceContext.ImmediateContext.MapSubresource(stagingTexture, 0, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None, out var stream);
                                    float invalidThreshold = 3.4028233e+33f;
                                    float min = invalidThreshold;
                                    float max = -invalidThreshold;
                                    // Zeros and values not below invalidThreshold are left out of
                                    // min and max. If every value is left out, min stays
                                    // invalidThreshold, max stays -invalidThreshold, and
                                    // DepthRange comes out negative.
                                    for (int i = 0; i < stagingTexture.Description.Height; ++i)
                                    {
                                        for (int j = 0; j < stagingTexture.Description.Width; ++j)
                                        {
                                            // Reads the first float of each 16-byte pixel at the
                                            // address i * RowPitch + j * 16. With i = 2, j = 3 and
                                            // a RowPitch of 4096, the offset is 8192 + 48 = 8240.
                                            float val = *(float*)((byte*)box.DataPointer.ToPointer() + i * box.RowPitch + j * 4 * sizeof(float));
                                            if (val != 0 && val < invalidThreshold)
                                            {
                                                if (val > max)
                                                {
                                                    max = val;
                                                }

                                                if (val < min)
                                                {
                                                    min = val;
                                                }
                                            }
                                        }
                                    }

                                    // For kept values ranging from 2.0 to 7.5, DepthMin is 2 and
                                    // DepthRange is 5.5.
                                    this.DepthRange = max - min;
                                    this.DepthMin = min;

                                    // The staging texture is unmapped before it is released.
                                    deviceContext.ImmediateContext.UnmapSubresource(stagingTexture, 0);
                                    stagingTexture.Dispose();
                                }
                            }
                        }
                    }
                }
            }
        }

        public void ActivateTexture(IDeviceContext deviceContext, int textureslot, int samplerslot)
        {
            // Builds the sampler from TextureSettings. AddressW is not set in the constructor, so
            // it keeps the settings object's default. A MaximumLod of float.MaxValue leaves every
            // mip level reachable.
            SamplerStateDescription descr = new SamplerStateDescription
            {
                AddressU = DirectXConversionHelpers.ToSharpDX(this.TextureSettings.AddressU),
                AddressV = DirectXConversionHelpers.ToSharpDX(this.TextureSettings.AddressV),
                AddressW = DirectXConversionHelpers.ToSharpDX(this.TextureSettings.AddressW),
                BorderColor = new SharpDX.Color4(this.TextureSettings.BorderColor.ToInt()),
                ComparisonFunction = Comparison.Always,
                Filter = DirectXConversionHelpers.ToSharpDX(this.TextureSettings.Filter),
                MaximumAnisotropy = 16,
                MaximumLod = float.MaxValue,
                MinimumLod = 0,
                MipLodBias = this.TextureSettings.MipBias,
            };

            this.ActivateTexture(textureslot, samplerslot, deviceContext, descr);
        }

        public void ActivateTexture(int textureunit, int samplerslot, IDeviceContext deviceContext, SamplerStateDescription samplerDesc)
        {
            // BuildTexture must have created the texture before this call. Otherwise it throws.
            if (this.texture == null)
            {
                throw new ApplicationException("Attempted to activate an uninitialized RenderTarget.");
            }

            // A new sampler is made on each call and disposed right after binding; the pipeline
            // keeps its own reference to the bound state.
            SamplerState sampler = new SamplerState(deviceContext.Device, samplerDesc);

            if (this.textureView == null)
            {
                // The view is cached until the texture is released, and then rebuilt for the new
                // texture.
                this.textureView = new ShaderResourceView(deviceContext.Device, this.texture);
            }

            deviceContext.ImmediateContext.PixelShader.SetSampler(samplerslot, sampler);
            sampler.Dispose();
            deviceContext.ImmediateContext.PixelShader.SetShaderResource(textureunit, this.textureView);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the texture and view only once, guarded by _disposed. Event handlers are not
        /// removed here because no device context is held.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            if (disposing)
            {
                this.texture?.Dispose();
                this.texture = null;

                this.textureView?.Dispose();
                this.textureView = null;
            }

            this._disposed = true;
        }
    }
}
