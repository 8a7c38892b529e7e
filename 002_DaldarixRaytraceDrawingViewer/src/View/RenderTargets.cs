/*
 * Manages one render target created through a renderer API manager, together with a per-canvas,
 * per-layer cache of texture asset usages read from a copied-target provider. InitializeTargets
 * must run first: it subscribes to resolution and camera changes, creates the target, fetches the
 * copy provider from the context and pushes the current stereo, size, descaling, toon and
 * post-processing settings onto it. Later setting changes go through SizeDependencyChanged, and
 * every write to the target happens under a lock on the target object. Size and pixel-dimension
 * changes are announced through PropertyChanged, and Shutdown undoes the subscriptions and
 * releases the target, the cached usages and the copy provider.
 */
namespace Daldarix.Raytrace.Drawing.Viewer.View
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using Daldarix.Common.Base.General;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.Currents;
    using Daldarix.Common.Interfaces.Raytrace;
    using Daldarix.ObjectPanarchy.Panarchy;
    using Daldarix.Raytrace.Drawing.Viewer.Drawing;
    using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
    using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
    using Daldarix.RenderOutputSettings.Utilities;

    //--------------------------------------------------------------------------------------------------
    /// <summary>
    /// A class to manage the Raytrace RenderTarget and its associated texture assets based on
    /// a single Raytrace RendererApi.</summary>
    [Obfuscation(Exclude = true)]
    public class RenderTargets : IRenderTargets, IViewportInformation, INotifyPropertyChanged
    {
        private readonly IContext context;
        private readonly IResolutionSettings resolutionSettings;
        private readonly IAnimationCurrents animationCurrents;
        readonly IRendererApiManager _rendererApiManager;
        /// <summary>
        /// Divisor applied to the target's resolution; it starts at 1 and the Descaling setter
        /// keeps it at 1 or more.
        /// </summary>
        private int _descalingDivisor = 1;
        /// <summary>
        /// Stays null until SetCameraAspectRatio is called; CurrentPixelDimensions only reads it in
        /// offline mode.
        /// </summary>
        private System.Nullable<Common.Base.Types.Float2> _aspectRatio = null;
        /// <summary>
        /// Set only by SetOffline; when true and output settings are present,
        /// CurrentPixelDimensions reports the output resolution instead of the target's descaled
        /// size.
        /// </summary>
        private bool _offlineMode;
        private Daldarix.Common.Interfaces.RenderOutputSettings.IRenderOutputSettings _renderOutputSettings;

        public event PropertyChangedEventHandler PropertyChanged;

        public RenderTargets(
            IContext context, 
            IResolutionSettings resolutionSettings, 
            IAnimationCurrents animationCurrents,
            IRendererApiManager rendererApiManager
            )
        {
            this.context = context;
            this.resolutionSettings = resolutionSettings;
            this.animationCurrents = animationCurrents;
            this._rendererApiManager = rendererApiManager;
            // The outer list is indexed by canvas and the inner lists by layer; the constructor
            // leaves them empty and GetTextureAsset fills them on demand. Event subscriptions are
            // made in InitializeTargets, not here.
            TargetTextures = new List<List<RenderTargetTextureAssetUsage>>();
        }
        // Normal targets need to be resized when the settings or
        // camera change.
        private void SizeDependencyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A camera change can switch stereo mode, which halves the height in
            // GetNormalModeSize, so stereo and size are updated along with the camera's toon and
            // post-processing settings. A resolution change only affects stereo and size, and
            // other property names are ignored.
            switch (args.PropertyName)
            {
                case "CurrentCamera":
                    UpdateStereo();
                    UpdateSizes();
                    UpdateToon();
                    UpdatePostprocessing();
                    break;
                case "Resolution":
                    UpdateStereo();
                    UpdateSizes();
                    break;
                default:
                    break;
            }
        }

        // Note: the design of Raytrace is convoluted, this needs
        // an RendererApi context first to create the targets, and
        // an RendererApi context will need at least one target to draw into
        public void InitializeTargets()
        {
            // Subscribing before the target exists is harmless, because each Update method returns
            // early while NormalModeTarget is null.
            resolutionSettings.PropertyChanged += SizeDependencyChanged;
            animationCurrents.CurrentsChanged += SizeDependencyChanged;

            IRendererApi rendererApi = _rendererApiManager.RendererApi;
            this.NormalModeTarget = rendererApi.CreateRenderTarget(RenderTargetOptions.Default);
            this.NormalModeCopy = context.Get<ICopiedRenderTargetProvider>();


            UpdateStereo();
            UpdateSizes();
            UpdateDescaling();
            UpdateToon();
            UpdatePostprocessing();
            // UpdateSizes raises CurrentSize only when the size actually changes, so it is raised
            // here unconditionally to announce the initial state.
            this.PropertyChanged.RaisePropertyChanged(this, "CurrentSize");
        }

        // decouple dependency again and destroy targets
        public void Shutdown()
        {
            // Unsubscribing first means no setting change can reach the Update methods while the
            // target is being disposed.
            resolutionSettings.PropertyChanged -= SizeDependencyChanged;
            animationCurrents.CurrentsChanged -= SizeDependencyChanged;
            if (this.NormalModeTarget != null)
            {
                // The lock is the same one the Update methods take, so disposal does not overlap a
                // resize or settings write on another thread.
                lock (this.NormalModeTarget)
                {
                    this.NormalModeTarget.Dispose();
                    this.NormalModeTarget = null;
                }
            }
            // Each cached usage is disposed before the lists are cleared, so a later
            // GetTextureAsset call starts from an empty cache.
            foreach (var canvas in this.TargetTextures)
            {
                foreach (var layer in canvas)
                {
                    layer.Dispose();
                }
            }
            this.TargetTextures.Clear();
            if (this.NormalModeCopy != null)
            {
                lock (this.NormalModeCopy)
                {
                    this.NormalModeCopy.Shutdown();
                    this.NormalModeCopy = null;
                }
            }
        }

        public IRenderTarget NormalModeTarget { get; set; }

        public ICopiedRenderTargetProvider NormalModeCopy { get; set; }

        private List<List<RenderTargetTextureAssetUsage>> TargetTextures { get; }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// These members read straight through NormalModeTarget, so they need InitializeTargets to
        /// have run and Shutdown not yet to have run.
        /// </summary>
        public int CanvasCount => this.NormalModeTarget.CanvasCount;

        public int ActiveCanvasIndex => this.NormalModeTarget.ActiveCanvasIndex;

        public int LayerCount(int canvasIndex)
        {
            return this.NormalModeTarget.GetLayerCount(canvasIndex);
        }

        public RenderTargetTextureAssetUsage GetTextureAsset(int canvasIndex, int layerIndex)
        {
            // Out-of-range indices return null before the cache is touched, so a bad request never
            // grows or trims it.
            if (canvasIndex < 0 || canvasIndex >= CanvasCount)
            {
                return null;
            }

            int layerCount = LayerCount(canvasIndex);
            if (layerIndex < 0 || layerIndex >= layerCount)
            {
                return null;
            }
            // The cache is brought into line with the target's current canvas and layer counts
            // before each lookup. For example, with 2 canvases, an empty cache and a request for
            // canvas 1 having 3 layers, two empty lists are added and canvas 1 then gets usages
            // for layers 0, 1 and 2.
            while(this.TargetTextures.Count < CanvasCount)
            {
                this.TargetTextures.Add(new List<RenderTargetTextureAssetUsage>());
            }
            while(this.TargetTextures[canvasIndex].Count < layerCount)
            {
                // The new usage's layer index is the list's count before the add, so each usage's
                // index matches its position in the list.
                this.TargetTextures[canvasIndex].Add(new RenderTargetTextureAssetUsage(this.NormalModeCopy, canvasIndex, this.TargetTextures[canvasIndex].Count));
            }
            // Surplus canvases are removed from the end, with each of their usages disposed; only
            // the requested canvas has its layer list trimmed, and other canvases keep their lists
            // until they are requested.
            while(this.TargetTextures.Count > CanvasCount)
            {
                foreach (var layer in this.TargetTextures[this.TargetTextures.Count - 1])
                {
                    layer.Dispose();
                }
                this.TargetTextures.RemoveAt(this.TargetTextures.Count-1);
            }
            while(this.TargetTextures[canvasIndex].Count > layerCount)
            {
                this.TargetTextures[canvasIndex][this.TargetTextures[canvasIndex].Count - 1].Dispose();
                this.TargetTextures[canvasIndex].RemoveAt(this.TargetTextures[canvasIndex].Count - 1);
            }
            // SetTargetFrameCount is called on each successful lookup, including when the usage
            // was already cached.
            this.TargetTextures[canvasIndex][layerIndex].SetTargetFrameCount();
            return this.TargetTextures[canvasIndex][layerIndex];
        }

        private Common.Base.Types.Int2 GetNormalModeSize()
        {
            // The size comes from the resolution settings rather than the target, so CurrentSize
            // follows the settings even before a resize has been applied.
            Common.Base.Types.Int2 res = new Common.Base.Types.Int2(
                this.resolutionSettings.Resolution.X,
                this.resolutionSettings.Resolution.Y);

            if (this.animationCurrents.CurrentCamera != null
                && this.animationCurrents.CurrentCamera.StereoMode == Common.Base.Types.CameraStereoTypes.StereoCrossEyes)
            {
                // account for stereo mode
                res.Y /= 2;
            }

            return res;
        }

        private void UpdateStereo()
        {
            if (animationCurrents.CurrentCamera == null || this.NormalModeTarget == null)
            {
                return;
            }

            lock (this.NormalModeTarget)
            {
                // Any stereo mode other than zero turns stereo on, and only cross-eyed mode also
                // halves the height in GetNormalModeSize.
                this.NormalModeTarget.Stereo = (uint)animationCurrents.CurrentCamera.StereoMode != 0;
            }
        }

        private void UpdateSizes()
        {
            // we do not yet support non-fixed resolutions, but perhaps
            // in the future we could give the user a choice to disable the resizing
            if (this.NormalModeTarget != null)
            {
                // IsInitialized becomes true the first time a size update finds a target, whether
                // or not the size changes.
                this.IsInitialized = true;
                // Technically, this is not as safe as it should
                // the maybe this does not even affect the caches...
                lock (this.NormalModeTarget)
                {
                    Daldarix.Common.Base.Types.Int2 currentNormalSize = GetNormalModeSize();
                    if (this.NormalModeTarget.Width != currentNormalSize.X ||
                        this.NormalModeTarget.Height != currentNormalSize.Y)
                    {
                        this.NormalModeTarget.SetSize(currentNormalSize.X, currentNormalSize.Y);
                    }
                    else
                    {
                        // Returning from inside the lock skips both notifications, so listeners
                        // hear about size only when the target was actually resized.
                        return;
                    }
                }
                this.PropertyChanged.RaisePropertyChanged(this, "CurrentSize");
                this.PropertyChanged.RaisePropertyChanged(this, "CurrentPixelDimensions");
            }
        }

        private void UpdateDescaling()
        {
            if (this.NormalModeTarget != null)
            {
                lock (this.NormalModeTarget)
                {
                    this.NormalModeTarget.Descaling = _descalingDivisor;
                }
            }
            // This notification is raised even when no target exists yet, and then
            // CurrentPixelDimensions reports (0, 0).
            this.PropertyChanged.RaisePropertyChanged(this, "CurrentPixelDimensions");
        }

        /// <summary>
        /// Gets or sets the divisor for progressive rendering. Results in faster feedback at lower resolution.
        /// </summary>
        public int Descaling 
        { 
            get => _descalingDivisor;
            set
            {
                // Values below 1 are clamped, so 0 or -3 become 1; setting the current value again
                // causes no update or notification.
                if (value < 1)
                {
                    value = 1;
                }
                if (this._descalingDivisor != value)
                {
                    this._descalingDivisor = value;
                    UpdateDescaling();
                }
            }
        }

        private void UpdateToon()
        {
            if (animationCurrents.CurrentCamera == null || this.NormalModeTarget == null)
            {
                return;
            }
            lock (this.NormalModeTarget)
            {
                // Toon settings are copied one by one from the current camera, and with no camera
                // the previous values remain on the target.
                this.NormalModeTarget.ToonEnabled = animationCurrents.CurrentCamera.ToonEnabled;
                this.NormalModeTarget.ToonBaseCanvas = animationCurrents.CurrentCamera.ToonBaseCanvas;
                this.NormalModeTarget.ToonEdgeColor = animationCurrents.CurrentCamera.ToonEdgeColor;
                this.NormalModeTarget.ToonDetailLevel = animationCurrents.CurrentCamera.ToonDetailLevel;
            }
        }

        private void UpdatePostprocessing()
        {
            // This does nothing while there is no target. With no camera, PostProcessing is set
            // to null.
            if (this.NormalModeTarget == null)
            {
                return;
            }
            lock (this.NormalModeTarget)
            {
                this.NormalModeTarget.PostProcessing = this.animationCurrents.CurrentCamera?.PostProcessingData;
            }
        }

        public Int2 CurrentSize => this.GetNormalModeSize();

        public Int2 CurrentPixelDimensions
        {
            get 
            {
                // if render output settings are available, use them to get the fixed resolution for offline mode
                if (this._offlineMode && this._renderOutputSettings != null)
                {
                    if (this._aspectRatio.HasValue)
                    {
                        // The aspect ratio is passed as X divided by Y, so a ratio of (16, 9) is
                        // passed as 16/9 to FixResolution.
                        var aspectRatio = this._aspectRatio.Value.X / this._aspectRatio.Value.Y;
                        return this._renderOutputSettings.FixResolution(aspectRatio);
                    }
                    else
                    {
                        // With no aspect ratio set, the reference pixel size from the output
                        // settings is truncated to int and returned as it is.
                        return new Int2(
                            (int)this._renderOutputSettings.SizeSettings.ReferenceWidthPixels,
                            (int)this._renderOutputSettings.SizeSettings.ReferenceHeightPixels
                            );
                    }
                }
                if (this.NormalModeTarget == null)
                {
                    return new Int2(0, 0);
                }

                // The descaled size reflects the Descaling divisor, unlike CurrentSize, which
                // reports the undivided size from the settings.
                return new Int2(this.NormalModeTarget.DescaledWidth, this.NormalModeTarget.DescaledHeight);
            }
        }

        /// <summary>
        /// The bounds start at the origin and at int.MaxValue on both axes, until a setter or
        /// SetTileBounds replaces them.
        /// </summary>
        Int2 tileBoundMin = new Int2(0, 0);
        Int2 tileBoundMax = new Int2(int.MaxValue, int.MaxValue);

        public Int2 TileBoundMin 
        { 
            get => this.tileBoundMin; 
            set
            {
                this.tileBoundMin = value;
                this.PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }
        public Int2 TileBoundMax 
        { 
            get => this.tileBoundMax;
            set
            {
                this.tileBoundMax = value;
                this.PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        public void SetTileBounds(Int2 min, Int2 max)
        {
            // Both fields are written before any notification, so a listener reacting to either
            // property sees the new minimum and maximum together.
            this.tileBoundMin = min;
            this.tileBoundMax = max;
            this.PropertyChanged.RaisePropertyChanged(this, nameof(this.TileBoundMax));
            this.PropertyChanged.RaisePropertyChanged(this, nameof(this.TileBoundMin));
        }

        public void SetCameraAspectRatio(Common.Base.Types.Float2 aspectRatio)
        {
            // Storing a ratio only affects CurrentPixelDimensions while offline mode is on, but
            // the notification is raised in either mode.
            _aspectRatio = aspectRatio;
            this.PropertyChanged.RaisePropertyChanged(this, "CurrentPixelDimensions");
        }

        public void SetOffline(bool offline, Daldarix.Common.Interfaces.RenderOutputSettings.IRenderOutputSettings renderOutputSettings)
        {
            // The mode and settings are only stored here and are read the next time
            // CurrentPixelDimensions is evaluated.
            _offlineMode = offline;

            _renderOutputSettings = renderOutputSettings;
        }
    }
}
