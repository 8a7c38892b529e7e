/*
 * Drives interactive rendering of a viewport on the WPF dispatcher thread. It owns at most one
 * renderer created from the renderer API, and it reacts to notifications from user settings,
 * render targets, transactions and the batch operator by restarting or re-queuing renders. A
 * render request goes from DataChanged or Start into QueueRender, which moves the state from Idle
 * to PreRender and posts DoRender; DoRender flushes pending batched invocations, validates or
 * creates the renderer and calls BeginRender. Results come back either straight into
 * RendererOnFrameReady or, when the API does not sync with the UI thread, through QueueFrame and
 * the frame queue's ControlDrawing event, and HandleFrameReady decides whether another pass
 * follows. Initialize subscribes to the notification sources and leaves NotReady; a pause counter,
 * a suppression counter, the stored last frame result and an optional cluster connection are
 * shared across these paths.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

using Boost.Common;

using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Boost;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
using Daldarix.UDrive.Drawing.Interfaces;

namespace Daldarix.Raytrace.Drawing.Viewer.View
{
    /// <summary>
    /// Derives from DispatcherObject, so VerifyAccess and CheckAccess bind the driver to the
    /// dispatcher of the thread that constructed it. Most entry points either assert that thread or
    /// re-post themselves onto it with Dispatcher.BeginInvoke.
    /// </summary>
    public class RenderDriver : System.Windows.Threading.DispatcherObject, Daldarix.Common.Interfaces.Raytrace.Drawing.IRenderDriver
    {
        public delegate void FrameReadyDelegate(Daldarix.Common.Base.Renderer.FrameReadyEventArgs eventArgs);
        private readonly Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IRendererApiProvider rendererApiProvider;
        private readonly Daldarix.Raytrace.Drawing.Viewer.Interfaces.IRenderTargets renderTargets;
        private readonly Daldarix.UDrive.Drawing.Interfaces.IFrameQueueing frameQueueing;
        /// <summary>
        /// Shared statistics sink holding frame counts, FPS, connection status, upload byte
        /// counters and the last exception; while its Exception is non-null, DoRender starts no new
        /// pass.
        /// </summary>
        private readonly Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IStatistics _stats;
        private readonly Daldarix.Raytrace.Drawing.Viewer.Interfaces.IRenderViewManager viewManager;
        /// <summary>
        /// Adding an invocation here counts as a data change; the queued invocations are executed
        /// right before each render, with data-change handling suppressed while they run.
        /// </summary>
        private readonly Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator delayedBatchOperator;
        private readonly Daldarix.Raytrace.Drawing.Viewer.Interfaces.IViewportTransactor viewportTransactor;
        private readonly Daldarix.Raytrace.RendererApi.Mapper.Mappers.IDocumentTransactor documentTransactor;
        private readonly Daldarix.Common.Interfaces.System.IUserSettings userSettings;
        private readonly Daldarix.Common.Interfaces.Boost.IBoostConnectionManager boostConnectionManager;
        private readonly Daldarix.Common.Interfaces.Progress.IProgressManager progressManager;
        /// <summary>
        /// Progress job and its single master task for a cluster upload, created on the first
        /// upload state that is not Finished and disposed on Finished or Done.
        /// </summary>
        private Daldarix.Common.Interfaces.Progress.IProgressState boostUploadProgressState;
        private Daldarix.Common.Interfaces.Progress.ProgressTask boostUploadProgressMasterTask;
        /// <summary>
        /// Last frame result received by QueueFrame or RendererOnFrameReady;
        /// FrameQueueingOnControlDrawing replays it, and KillCluster reads it to choose the
        /// reported job status.
        /// </summary>
        private Daldarix.Common.Base.Renderer.FrameReadyEventArgs _frameReadyEventArgs;
        /// <summary>
        /// Non-null only while a cluster connection is held; it is taken from the renderer API in
        /// InitializeClusterFromUserSettings and set back to null whenever the cluster is dropped.
        /// </summary>
        private Daldarix.Common.Interfaces.IClusterManager clusterManager;
        /// <summary>
        /// Motion-blur amount last derived from the frame rate; DestroyRenderer resets it to 0.
        /// </summary>
        private float _frameDependentMotionBlur;
        /// <summary>
        /// Set between SetRenderConditionsForInline and RevertRenderConditionsForInline; while it
        /// is set, QueueRender, DoRender and Downscale do nothing.
        /// </summary>
        private bool _isInlineRendering;
        private Daldarix.Raytrace.Drawing.Viewer.View.RenderingState _currentState;
        /// <summary>
        /// Last value sent to boostConnectionManager.SetStatus, kept so that frames with an
        /// unchanged result do not resend it.
        /// </summary>
        private Boost.Common.ClusterRenderingStatus _clusterRenderingStatus;
        private static readonly Daldarix.Common.Base.Diagnostics.ILog log = Daldarix.Common.Base.Diagnostics.LogManager.GetLogger();
        /// <summary>
        /// Debounce timer for wait mode: it is created on the first data change, restarted by later
        /// ones, and its tick calls ReBeginRendering once changes pause for
        /// BlendModeDelayTimerMilliseconds.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer waitModeCancelTimer;
        /// <summary>
        /// Counts BeginRender calls since the last accepted data change; DataChanged resets it and
        /// DoRender increments it.
        /// </summary>
        private int renderCallsSinceLastDataChange;
        /// <summary>
        /// Dirty flag consumed by UpdateRenderOptions; cluster setting changes, render-target
        /// resizes and renderer creation set it.
        /// </summary>
        private bool renderOptionsChanged;
        /// <summary>
        /// True while passes render at reduced resolution after a data change; the setter only lets
        /// it become true while AllowPreviewMode holds.
        /// </summary>
        private bool _previewMode;
        /// <summary>
        /// Set by Invalidate; the next DoRender then reapplies view options and passes true to
        /// BeginRender, and clears the flag afterwards.
        /// </summary>
        private bool _invalidateNextFrame;
        public event System.EventHandler IsPausedChanged;
        public event System.EventHandler<Daldarix.Common.Base.Renderer.FrameReadyEventArgs> FrameRendered;
        public event System.EventHandler<Daldarix.Common.Base.Renderer.ClusterStatusEventArgs> ClusterStatusChanged;

        /// <summary>
        /// The getter reads and also updates the state. Outside NotReady, a renderer that reports
        /// IsRendering forces Rendering, and once it stops, a stored Rendering becomes PostRender.
        /// Example: state Rendering and the renderer has finished, so the getter stores and returns
        /// PostRender. Idle and PreRender are returned unchanged unless the renderer is busy.
        /// </summary>
        public Daldarix.Raytrace.Drawing.Viewer.View.RenderingState CurrentState
        {
            get
            {
                if (_currentState != RenderingState.NotReady)
                {
                    if (Renderer != null && Renderer.IsRendering)
                    {
                        _currentState = RenderingState.Rendering;
                    }
                    else if (_currentState == RenderingState.Rendering)
                    {
                        _currentState = RenderingState.PostRender;
                    }
                }
                return _currentState;
            }
            private set
            {
                _currentState = value;
            }
        }

        public Daldarix.Common.Interfaces.Raytrace.IRenderer Renderer { get; private set; }

        public bool IsInitialized
        {
            get
            {
                return CurrentState != RenderingState.NotReady;
            }
        }

        public bool PreviewMode
        {
            get
            {
                return _previewMode;
            }
            set
            {
                // A request is combined with AllowPreviewMode, so setting true while downscaling
                // is not allowed leaves preview mode off.
                _previewMode = value && AllowPreviewMode;
            }
        }

        public bool AllowPreviewMode
        {
            get
            {
                // Preview rendering needs all of these: the caller has not disabled it, the user
                // chose downscaling acceleration, the method is neither Cluster nor Realtime,
                // display is Continuous, the layer accumulates samples, and the API supports
                // downscaling.
                return _previewModeAllowed
                    && userSettings.InteractivityAccelerationMode == InteractivityAccelerationModes.Downscaling
                    && userSettings.RendererSelection != RenderingMethodEnum.Cluster
                    && userSettings.RendererSelection != RenderingMethodEnum.Realtime
                    && userSettings.DisplayMethod == DisplayMethodEnum.Continuous
                    && IsAccumulatingRenderLayer(userSettings.RenderLayer)
                    && rendererApiProvider.RendererApi.SupportsDownscaling();
            }
            set
            {
                // Stores the caller's permission; if the combined check now fails, preview mode is
                // switched off at once.
                _previewModeAllowed = value;
                if (!AllowPreviewMode)
                {
                    PreviewMode = false;
                }
            }
        }

        /// <summary>
        /// A counter presented as a flag: each true increments and each false decrements, so every
        /// true must be paired with a false. DataChanged ignores changes while the count is
        /// positive.
        /// </summary>
        private bool SuppressWaitModeTrigger
        {
            get
            {
                return suppressCount > 0;
            }
            set
            {
                suppressCount += value ? 1 : -1;
            }
        }

        public bool IsPaused
        {
            get
            {
                // Paused while pauseCount is above zero; the field starts at 1, so the driver
                // counts as paused until Initialize decides otherwise.
                return pauseCount > 0;
            }
        }

        /// <summary>
        /// Reports Disconnected without a cluster manager. When it is connected, the finer status
        /// kept in the statistics (uploading, rendering and so on) is returned; any cluster status
        /// other than Connected or Connecting maps to Error.
        /// </summary>
        public Daldarix.Common.Base.Renderer.ConnectionStatus ClusterConnectionStatus
        {
            get
            {
                if (clusterManager == null)
                {
                    return ConnectionStatus.Disconnected;
                }
                switch (clusterManager.Status)
                {
                    case Daldarix.Common.Interfaces.ClusterStatus.Connected:
                        return _stats.ConnectionStatus;
                    case Daldarix.Common.Interfaces.ClusterStatus.Connecting:
                        return ConnectionStatus.Connecting;
                    default:
                        return ConnectionStatus.Error;
                }
            }
        }

        private bool FrameAvailable
        {
            get
            {
                // A frame counts as available once RendererIterations reports at least one pass.
                return RendererIterations() > 0;
            }
        }

        /// <summary>
        /// A paused driver keeps rendering until a first frame exists; this combined check is what
        /// stops the render paths, so pausing still leaves an initial image.
        /// </summary>
        private bool IsPausedAndFrameAvailable
        {
            get
            {
                return IsPaused && FrameAvailable;
            }
        }

        private Daldarix.Common.Interfaces.Raytrace.IRendererApi RendererApi
        {
            get
            {
                // Asserts the dispatcher thread before returning the provider's API; QueueFrame
                // and RenderTargetsPropertyChanged read rendererApiProvider.RendererApi directly
                // and skip this check.
                VerifyAccess();
                return rendererApiProvider.RendererApi;
            }
        }

        /// <summary>
        /// When true, HandleFrameReady recomputes the motion blur from the frame rate on the next
        /// frame with more than 5 iterations.
        /// </summary>
        private bool _invalidateFrameDependentMotionBlur = true;
        /// <summary>
        /// Time of the last accepted data change; Downscale ends preview mode once more than
        /// previewModeTimeOut has passed since then.
        /// </summary>
        private System.DateTime lastDataChangedAt = System.DateTime.Now;
        /// <summary>
        /// The first preview pass after a data change reuses lastPreviewModePixelScale instead of
        /// adapting it to the last frame duration.
        /// </summary>
        private bool _previewModeFirstFrame = true;
        private bool _previewModeAllowed = true;
        /// <summary>
        /// Descaling factor for preview passes, kept within 2 to 6 by Downscale and remembered
        /// across data changes.
        /// </summary>
        private int lastPreviewModePixelScale = 2;
        private System.DateTime lastRenderStarted = System.DateTime.Now;
        /// <summary>
        /// Measured in RendererOnFrameReady from lastRenderStarted, which DoRender sets, to the
        /// moment the frame is copied.
        /// </summary>
        private System.TimeSpan lastFrameDuration = System.TimeSpan.Zero;
        private System.TimeSpan previewModeTimeOut = System.TimeSpan.FromSeconds(0.1);
        /// <summary>
        /// Starts true so that the first cluster render pushes the cluster options;
        /// InitializeClusterFromUserSettings clears it once the boost connection is available.
        /// </summary>
        private bool clusterSettingsChanged = true;
        private int pauseCount = 1;
        private int suppressCount;
        /// <summary>
        /// Debounce delay of the wait-mode timer, in milliseconds.
        /// </summary>
        private const int BlendModeDelayTimerMilliseconds = 200;
        /// <summary>
        /// Renderer counters seen by the previous HandleFrameReady, compared with the current ones
        /// to detect a frame that has not changed.
        /// </summary>
        private int _iterations;
        private int _renderUpdateCount;

        /// <summary>
        /// Lists the layers treated as accumulating over iterations. Any other layer returns false,
        /// which rules out preview mode and lets RendererIterations count a Fast pass as one
        /// iteration.
        /// </summary>
        public static bool IsAccumulatingRenderLayer(Daldarix.Common.Interfaces.Framework.RenderLayers renderLayer)
        {
            switch (renderLayer)
            {
                case RenderLayers.Beauty:
                case RenderLayers.Diffuse:
                case RenderLayers.Specular:
                case RenderLayers.Reflection:
                case RenderLayers.Refraction:
                case RenderLayers.Shadow:
                case RenderLayers.AmbientOcclusion:
                case RenderLayers.Emission:
                case RenderLayers.Illumination:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only stores the dependencies; nothing is subscribed and the state is not Idle until
        /// Initialize runs on the same dispatcher thread.
        /// </summary>
        public RenderDriver(Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IRendererApiProvider rendererApiProvider, Daldarix.Raytrace.Drawing.Viewer.Interfaces.IRenderTargets renderTargets, Daldarix.UDrive.Drawing.Interfaces.IFrameQueueing frameQueueing, Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IStatistics stats, Daldarix.Raytrace.Drawing.Viewer.Interfaces.IRenderViewManager viewManager, Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator delayedBatchOperator, Daldarix.Raytrace.Drawing.Viewer.Interfaces.IViewportTransactor viewportTransactor, Daldarix.Raytrace.RendererApi.Mapper.Mappers.IDocumentTransactor documentTransactor, Daldarix.Common.Interfaces.System.IUserSettings userSettings, Daldarix.Common.Interfaces.Boost.IBoostConnectionManager boostConnectionManager, Daldarix.Common.Interfaces.Progress.IProgressManager progressManager)
        {
            this.rendererApiProvider = rendererApiProvider;
            this.userSettings = userSettings;
            this.progressManager = progressManager;
            this.viewportTransactor = viewportTransactor;
            this.delayedBatchOperator = delayedBatchOperator;
            this.viewManager = viewManager;
            _stats = stats;
            this.frameQueueing = frameQueueing;
            this.renderTargets = renderTargets;
            this.boostConnectionManager = boostConnectionManager;
            this.documentTransactor = documentTransactor;
        }

        /// <summary>
        /// Uses the renderer's count when it is non-zero. At zero, a Fast render on a
        /// non-accumulating layer still counts as one iteration, so its frame is treated as
        /// available. Example: Fast with a layer outside the accumulating list and 0 iterations
        /// gives 1; Accurate with 0 iterations gives 0. No renderer gives 0.
        /// </summary>
        private int RendererIterations()
        {
            if (Renderer == null)
            {
                return 0;
            }
            int iterations = Renderer.Iterations;
            if (iterations != 0)
            {
                return iterations;
            }
            if (userSettings.RendererSelection == RenderingMethodEnum.Fast && !IsAccumulatingRenderLayer(userSettings.RenderLayer))
            {
                iterations++;
            }
            return iterations;
        }

        private void HandleUserSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Ignored until initialization and while there is no renderer; after that, at most one
            // of the branches below runs for each change.
            if (!IsInitialized || Renderer == null)
            {
                return;
            }
            if (e.PropertyName == "RendererSelection")
            {
                // ProRender switches its rendering system through an attribute on the options
                // object; other engines need the renderer and any cluster torn down, so that the
                // next DoRender creates a renderer for the new method.
                if (userSettings.RenderEngine == RenderEngine.ProRender)
                {
                    AttributeSet attributes = new AttributeSet();
                    // The attribute value is the enum member's name, as produced by ToString.
                    attributes.AssignAttribute<string>("rpr_rendering_system", userSettings.RendererSelection.ToString());
                    using (ITransactionApi transaction = viewportTransactor.PushNonBroadcastTransaction())
                    {
                        transaction.ModifyAttributes(viewManager.OptionsName, attributes);
                    }
                }
                else
                {
                    DestroyRenderer();
                    KillCluster(true);
                    UpdateSampleCount();
                }
                return;
            }
            // Any setting whose name starts with Cluster only marks the options dirty;
            // ValidateRenderer pushes them before the next pass.
            if (e.PropertyName.StartsWith("Cluster"))
            {
                clusterSettingsChanged = true;
                renderOptionsChanged = true;
                return;
            }
            if (e.PropertyName == "DenoiserEnabled")
            {
                Options options = new Options();
                options.AssignAttribute<bool>("post_denoiser_enabled", userSettings.DenoiserEnabled);
                using (ITransactionApi transaction = viewportTransactor.PushNonBroadcastTransaction())
                {
                    transaction.ModifyOptions(viewManager.OptionsName, options);
                }
                QueueRender();
                return;
            }
            // Reached for DenoiserPassCount; rebuilds both denoiser attributes from the current
            // settings.
            if (e.PropertyName == "DenoiserEnabled" || e.PropertyName == "DenoiserPassCount")
            {
                Options options = new Options();
                InitDenoiser(options, false);
                using (ITransactionApi transaction = viewportTransactor.PushNonBroadcastTransaction())
                {
                    transaction.ModifyOptions(viewManager.OptionsName, options);
                }
                QueueRender();
                return;
            }
            // The new limit is written through UpdateSampleCount, and the queued render only
            // starts if the state is Idle.
            if (e.PropertyName == "FastRenderingSampleCount" || e.PropertyName == "AccurateRenderingSampleCount")
            {
                UpdateSampleCount();
                QueueRender();
                return;
            }
            if (e.PropertyName == "RenderLayer")
            {
                // The motion blur is zeroed and the statistics restarted before the layer
                // switches; HandleFrameReady recomputes the blur once enough iterations have
                // passed on the new layer.
                Options options = new Options();
                options.AssignAttribute<float>("frame_dependent_motion_blur", 0f);
                using (ITransactionApi transaction = viewportTransactor.PushNonBroadcastTransaction())
                {
                    transaction.ModifyOptions(viewManager.OptionsName, options);
                }
                _stats.Restart();
                _invalidateFrameDependentMotionBlur = true;
                UpdateRenderLayer();
                QueueRender();
                return;
            }
            if (e.PropertyName == "FastModeAutoCameraMotionBlur" || e.PropertyName == "UpscalingMode")
            {
                // Cancels the running pass first (argument true), then resets the motion blur as
                // the layer branch does, without touching the layer.
                Renderer?.Cancel(true);
                Options options = new Options();
                options.AssignAttribute<float>("frame_dependent_motion_blur", 0f);
                using (ITransactionApi transaction = viewportTransactor.PushNonBroadcastTransaction())
                {
                    transaction.ModifyOptions(viewManager.OptionsName, options);
                }
                _stats.Restart();
                _invalidateFrameDependentMotionBlur = true;
                QueueRender();
            }
        }

        private void RenderTargetsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Acts only when the API upscales in Fast mode and the target size changed: it marks
            // the options dirty, cancels the pass and forces a motion-blur recomputation. It
            // queues no render itself.
            if (rendererApiProvider.RendererApi.Details.SupportsUpscalingInFastMode && e.PropertyName == "CurrentSize")
            {
                renderOptionsChanged = true;
                Renderer?.Cancel(true);
                Options options = new Options();
                options.AssignAttribute<float>("frame_dependent_motion_blur", 0f);
                using (ITransactionApi transaction = viewportTransactor.PushNonBroadcastTransaction())
                {
                    transaction.ModifyOptions(viewManager.OptionsName, options);
                }
                _stats.Restart();
                _invalidateFrameDependentMotionBlur = true;
            }
        }

        private void RenderOptionsChanged()
        {
            renderOptionsChanged = true;
        }

        private void UpdateRenderOptions()
        {
            // Consumes the dirty flag once. Cluster video options are pushed only when Cluster is
            // selected and the cluster manager is connected; otherwise only the statistics
            // restart.
            if (Renderer == null || !renderOptionsChanged)
            {
                return;
            }
            renderOptionsChanged = false;
            if (userSettings.RendererSelection == RenderingMethodEnum.Cluster && clusterManager != null && clusterManager.Status == Daldarix.Common.Interfaces.ClusterStatus.Connected)
            {
                Renderer.SetOption("video_mode", userSettings.ClusterTransmissionMode.ToString().ToLower());
                Renderer.SetOption("video_bitrate", userSettings.ClusterBitrate);
                Renderer.SetOption("video_framerate", userSettings.ClusterFrameRate);
                // Settings are multiplied and truncated to int: a latency of 0.5 at a frame rate
                // of 30 gives 15.
                Renderer.SetOption("video_maxlag", (int)(userSettings.ClusterLatency * userSettings.ClusterFrameRate));
                Renderer.SetOption("video_format", userSettings.ClusterTransmissionFormat.ToString().ToLower());
            }
            _stats.Restart();
        }

        /// <summary>
        /// Writes the view manager's sample count as the progressive max-samples limit, together
        /// with a fixed max-time value, in one non-broadcast transaction.
        /// </summary>
        private void UpdateSampleCount()
        {
            Options options = new Options();
            options.AssignAttribute<int>("progressive_rendering_max_samples", viewManager.GetSampleCount());
            options.AssignAttribute<int>("progressive_rendering_max_time", 100000);
            using (ITransactionApi transaction = viewportTransactor.PushNonBroadcastTransaction())
            {
                transaction.ModifyOptions(viewManager.OptionsName, options);
            }
        }

        private void UpdateRenderLayer()
        {
            // Falls back to Beauty when the layer is not supported for the chosen method. All
            // renders are cancelled before the canvas switches, and nothing happens when the
            // canvas already matches.
            RenderLayers renderLayer = IsRenderLayerSupported(userSettings.RendererSelection, userSettings.RenderLayer) ? userSettings.RenderLayer : RenderLayers.Beauty;
            if (renderTargets.NormalModeTarget.ActiveCanvas != renderLayer)
            {
                rendererApiProvider.RendererApi?.CancelAllRenders(true);
                renderTargets.NormalModeTarget.ActiveCanvas = renderLayer;
            }
        }

        private bool IsRenderLayerSupported(Daldarix.Common.Interfaces.System.RenderingMethodEnum rs, Daldarix.Common.Interfaces.Framework.RenderLayers rl)
        {
            // Only AmbientOcclusion is restricted. Because && binds tighter than ||, Fast with
            // AmbientOcclusion gives true, Accurate or Cluster with AmbientOcclusion gives false,
            // and any other layer gives true.
            return rs != RenderingMethodEnum.Cluster && rs != RenderingMethodEnum.Accurate || rl != RenderLayers.AmbientOcclusion;
        }

        private void SetViewOptions()
        {
            // Builds the denoiser options from the settings, mirrors them onto the normal-mode
            // target, then commits them in one transaction. The QueueRender call only has an
            // effect while the state is Idle.
            if (!IsInitialized || string.IsNullOrEmpty(viewManager.OptionsName))
            {
                return;
            }
            Options options = new Options();
            InitDenoiser(options, false);
            QueueRender();
            if (renderTargets.NormalModeTarget != null)
            {
                AttributeEntry entry;
                // Reads back the values InitDenoiser just wrote; a missing key leaves the target's
                // value unchanged, and a null entry gives false for enabled and 1 for the start
                // pass.
                if (options.Attributes.ContainsKey("post_denoiser_enabled"))
                {
                    options.Attributes.TryGetValue("post_denoiser_enabled", out entry);
                    bool denoiserEnabled = entry != null && Convert.ToBoolean(entry.Value);
                    renderTargets.NormalModeTarget.DenoiserEnabled = denoiserEnabled;
                }
                if (options.Attributes.ContainsKey("post_denoiser_start_iteration"))
                {
                    options.Attributes.TryGetValue("post_denoiser_start_iteration", out entry);
                    int denoiserStartPass = entry == null ? 1 : Convert.ToInt32(entry.Value);
                    renderTargets.NormalModeTarget.DenoiserStartPass = denoiserStartPass;
                }
                renderTargets.NormalModeTarget.UpdateDenoiserEnabled();
            }
            using (ITransactionApi transaction = viewportTransactor.PushNonBroadcastTransaction())
            {
                transaction.ModifyOptions(viewManager.OptionsName, options);
            }
        }

        /// <summary>
        /// Enters inline rendering, which stops the driver's own render loop. A renderer is
        /// destroyed unless the engine is ProRender, and the denoiser is forced on when
        /// enableDenoiser is true.
        /// </summary>
        public void SetRenderConditionsForInline(bool enableDenoiser)
        {
            _isInlineRendering = true;
            frameQueueing.UnsubscribeOnDraw = true;
            if (userSettings.RenderEngine != RenderEngine.ProRender)
            {
                DestroyRenderer();
            }
            SetViewOptionsForInline(enableDenoiser);
        }

        public void RevertRenderConditionsForInline()
        {
            // The Completed result is stored first so that KillCluster reports the completed job
            // status. Invalidate runs while inline rendering is still flagged, so it cancels
            // nothing and any immediate QueueRender is dropped; Cease then sets Idle before the
            // flag clears.
            _frameReadyEventArgs = new FrameReadyEventArgs(RenderResult.Completed);
            KillCluster(true);
            UpdateSampleCount();
            Invalidate();
            Cease();
            _isInlineRendering = false;
        }

        /// <summary>
        /// Works like SetViewOptions but neither queues a render nor updates the render target;
        /// enableDenoiser overrides the user's denoiser setting.
        /// </summary>
        private void SetViewOptionsForInline(bool enableDenoiser)
        {
            if (!IsInitialized || string.IsNullOrEmpty(viewManager.OptionsName))
            {
                return;
            }
            Options options = new Options();
            InitDenoiser(options, enableDenoiser);
            using (ITransactionApi transaction = viewportTransactor.PushNonBroadcastTransaction())
            {
                transaction.ModifyOptions(viewManager.OptionsName, options);
            }
        }

        /// <summary>
        /// Always writes both attributes: enabled when forced or when the user turned it on, and
        /// the start iteration taken from DenoiserPassCount.
        /// </summary>
        private void InitDenoiser(Daldarix.Common.Interfaces.Raytrace.Data.Options options, bool enableDenoiser = false)
        {
            if (enableDenoiser || userSettings.DenoiserEnabled)
            {
                options.AssignAttribute<bool>("post_denoiser_enabled", true);
            }
            else
            {
                options.AssignAttribute<bool>("post_denoiser_enabled", false);
            }
            options.AssignAttribute<int>("post_denoiser_start_iteration", userSettings.DenoiserPassCount);
        }

        /// <summary>
        /// Each added batched invocation counts as a data change; changes raised while the
        /// invocations later execute are ignored through SuppressWaitModeTrigger.
        /// </summary>
        private void DelayedBatchOperator_InvocationAdded(object sender, System.EventArgs e)
        {
            DataChanged();
        }

        private void InvokeFrameRendered(Daldarix.Common.Base.Renderer.FrameReadyEventArgs e)
        {
            // Asserts the dispatcher thread, so FrameRendered handlers always run on it.
            VerifyAccess();
            FrameRendered?.Invoke(this, e);
        }

        public void Initialize(bool startPaused)
        {
            // Subscribes to every notification source, moves from NotReady to Idle and sets
            // pauseCount to 1 or 0 outright, discarding earlier Pause calls. Start runs only when
            // not paused, raising IsPausedChanged and queuing the first render.
            VerifyAccess();
            ((INotifyPropertyChanged)userSettings).PropertyChanged += HandleUserSettingsPropertyChanged;
            ((INotifyPropertyChanged)renderTargets).PropertyChanged += RenderTargetsPropertyChanged;
            delayedBatchOperator.InvocationAdded += DelayedBatchOperator_InvocationAdded;
            ((ITransactor)documentTransactor).TransactionComplete += DocumentTransactor_TransactionComplete;
            viewportTransactor.TransactionComplete += ViewportTransactor_TransactionComplete;
            frameQueueing.ControlDrawing += FrameQueueingOnControlDrawing;
            RendererApi.RendererRecreatingRequested += RendererApiRendererRecreatingRequested;
            boostConnectionManager.RequestDisconnection += BoostConnectionManagerRequestDisconnection;
            CurrentState = RenderingState.Idle;
            if (startPaused)
            {
                pauseCount = 1;
            }
            else
            {
                pauseCount = 0;
            }
            if (!startPaused)
            {
                Start();
            }
        }

        public void Shutdown()
        {
            // Stops the wait timer, destroys the renderer and disconnects the cluster without
            // reporting a job status. It then sets NotReady so that late DataChanged, DoRender and
            // frame callbacks return early, and finally unsubscribes what Initialize attached.
            VerifyAccess();
            waitModeCancelTimer?.Stop();
            DestroyRenderer();
            KillCluster(false);
            CurrentState = RenderingState.NotReady;
            ((INotifyPropertyChanged)userSettings).PropertyChanged -= HandleUserSettingsPropertyChanged;
            ((INotifyPropertyChanged)renderTargets).PropertyChanged -= RenderTargetsPropertyChanged;
            delayedBatchOperator.InvocationAdded -= DelayedBatchOperator_InvocationAdded;
            ((ITransactor)documentTransactor).TransactionComplete -= DocumentTransactor_TransactionComplete;
            viewportTransactor.TransactionComplete -= ViewportTransactor_TransactionComplete;
            frameQueueing.ControlDrawing -= FrameQueueingOnControlDrawing;
            RendererApi.RendererRecreatingRequested -= RendererApiRendererRecreatingRequested;
            boostConnectionManager.RequestDisconnection -= BoostConnectionManagerRequestDisconnection;
        }

        /// <summary>
        /// Pauses nest. Only the change from 0 to 1 cancels rendering and raises IsPausedChanged;
        /// further calls only raise the count.
        /// </summary>
        public void Pause()
        {
            VerifyAccess();
            if (!IsInitialized)
            {
                return;
            }
            if (pauseCount == 0)
            {
                Cease();
                pauseCount++;
                IsPausedChanged?.Invoke(this, EventArgs.Empty);
                return;
            }
            pauseCount++;
        }

        /// <summary>
        /// Each call undoes one Pause, and the change from 1 to 0 raises IsPausedChanged and queues
        /// a render. A call at 0 only logs a warning.
        /// </summary>
        public void Unpause()
        {
            VerifyAccess();
            if (!IsInitialized)
            {
                return;
            }
            if (pauseCount == 0)
            {
                log.Warn("Pause count is already 0.");
                return;
            }
            pauseCount--;
            if (pauseCount == 0)
            {
                Start();
            }
        }

        private void Start()
        {
            VerifyAccess();
            IsPausedChanged?.Invoke(this, EventArgs.Empty);
            QueueRender();
        }

        /// <summary>
        /// Cancels any renderer with argument false, then sets Idle and marks the statistics frame
        /// invalid. Reading CurrentState for the log and the check may first update it from the
        /// renderer's IsRendering.
        /// </summary>
        private void Cease()
        {
            VerifyAccess();
            log.Debug("Cease called. JobStatus=" + CurrentState.ToString());
            Renderer?.Cancel(false);
            if (Renderer != null)
            {
                if (CurrentState == RenderingState.Rendering || CurrentState == RenderingState.PreRender || CurrentState == RenderingState.PostRender)
                {
                    Renderer.Cancel(false);
                }
            }
            CurrentState = RenderingState.Idle;
            _stats.FrameValid = false;
        }

        /// <summary>
        /// Central follow-up logic after a pass: it updates statistics and motion blur, publishes
        /// the frame, then decides from the display method, frame change and sample limit whether
        /// to queue the next pass.
        /// </summary>
        private void HandleFrameReady(Daldarix.Common.Base.Renderer.FrameReadyEventArgs eventArgs)
        {
            VerifyAccess();
            if (!IsInitialized)
            {
                log.Info("Shutting down - ignoring HandleFrameReady");
                return;
            }
            // Back to Idle so that QueueRender below can start the next pass.
            CurrentState = RenderingState.Idle;
            if (IsPausedAndFrameAvailable)
            {
                return;
            }
            int iterations = RendererIterations();
            if (_stats != null)
            {
                _stats.Exception = eventArgs.Exception;
                _stats.FrameUpdate(iterations, eventArgs.ImageUnchanged);
                // Computed once per invalidation, after more than 5 iterations with a positive
                // frame rate: FPS times 0.01, capped at 1. Example: 40 FPS gives 0.4, and 150 FPS
                // gives 1.
                if (_invalidateFrameDependentMotionBlur && userSettings.FastModeAutoCameraMotionBlur && _stats.FramesPerSecond > 0f && iterations > 5)
                {
                    _invalidateFrameDependentMotionBlur = false;
                    _frameDependentMotionBlur = Math.Min(_stats.FramesPerSecond * 0.01f, 1f);
                    Options options = new Options();
                    options.AssignAttribute<float>("frame_dependent_motion_blur", _frameDependentMotionBlur);
                    using (ITransactionApi transaction = viewportTransactor.PushNonBroadcastTransaction())
                    {
                        transaction.ModifyOptions(viewManager.OptionsName, options);
                    }
                }
                if (iterations > 0)
                {
                    _stats.FrameValid = true;
                }
            }
            // FrameRendered is raised only for frames with at least one iteration.
            if (iterations > 0)
            {
                InvokeFrameRendered(new FrameReadyEventArgs(eventArgs));
            }
            // Manual display never queues follow-up passes. Wait mode continues only when its
            // debounce timer is not pending, and any other non-Continuous method stops here.
            if (userSettings.DisplayMethod == DisplayMethodEnum.Manual)
            {
                return;
            }
            if (userSettings.DisplayMethod != DisplayMethodEnum.Continuous)
            {
                if (userSettings.DisplayMethod != DisplayMethodEnum.WaitMode || waitModeCancelTimer != null && waitModeCancelTimer.IsEnabled)
                {
                    return;
                }
            }
            // Unchanged means no new iterations and no new render updates since the previous call,
            // on an API without intermediate results. Example: 12 iterations before and now with
            // an equal update count, so no frame is queued.
            bool frameUnchanged = _iterations >= iterations
                && _renderUpdateCount == Renderer?.RenderUpdateCount
                && !rendererApiProvider.RendererApi.Details.SupportsIntermediateResultsBetweenIterations;
            if (!frameUnchanged && RendererApi.Details.SyncRenderDriverWithUIThread)
            {
                DoQueue();
            }
            if (Renderer != null)
            {
                _iterations = Renderer.Iterations;
                _renderUpdateCount = Renderer.RenderUpdateCount;
            }
            // Stops once the iterations reach the view manager's sample count.
            if (iterations >= viewManager.GetSampleCount())
            {
                CurrentState = RenderingState.Idle;
                return;
            }
            // A partial result keeps going: in sync mode the next pass is queued, otherwise the
            // state stays PreRender and the frame queue drives further frames. Completed or Failed
            // ends at Idle.
            if (eventArgs.Result != RenderResult.Completed && eventArgs.Result != RenderResult.Failed)
            {
                if (RendererApi.Details.SyncRenderDriverWithUIThread)
                {
                    QueueRender();
                    return;
                }
                CurrentState = RenderingState.PreRender;
                return;
            }
            CurrentState = RenderingState.Idle;
        }

        private void ViewportTransactor_TransactionComplete(object sender, System.EventArgs e)
        {
            DataChanged();
        }

        private void DocumentTransactor_TransactionComplete(object sender, System.EventArgs e)
        {
            DataChanged();
        }

        /// <summary>
        /// Used only when the API does not sync with the UI thread. While the frame queue draws,
        /// pending invocations run with data changes suppressed, then the stored result is fed
        /// through RendererOnFrameReady; a null stored result makes that call return at once.
        /// </summary>
        private void FrameQueueingOnControlDrawing(object sender, Daldarix.UDrive.Drawing.Interfaces.FrameDrawArgs e)
        {
            if (IsPaused || RendererApi.Details.SyncRenderDriverWithUIThread)
            {
                return;
            }
            SuppressWaitModeTrigger = true;
            delayedBatchOperator.ExecuteInvocations();
            SuppressWaitModeTrigger = false;
            RendererOnFrameReady(sender, _frameReadyEventArgs);
        }

        /// <summary>
        /// The API asked for recreation, so the renderer and cluster are torn down and initialized
        /// targets are rebuilt; ValidateRenderer creates the next renderer when a render is
        /// requested.
        /// </summary>
        private void RendererApiRendererRecreatingRequested(object sender, System.EventArgs e)
        {
            DestroyRenderer();
            KillCluster(true);
            if (renderTargets.IsInitialized)
            {
                renderTargets.Shutdown();
                renderTargets.InitializeTargets();
            }
        }

        /// <summary>
        /// Completes the caller's TaskCompletionSource with true in both cases; the renderer and
        /// cluster are torn down only while a cluster manager is held.
        /// </summary>
        private void BoostConnectionManagerRequestDisconnection(object sender, System.Threading.Tasks.TaskCompletionSource<bool> e)
        {
            if (clusterManager == null)
            {
                e.SetResult(true);
                return;
            }
            DestroyRenderer();
            KillCluster(true);
            e.SetResult(true);
        }

        private void DataChanged()
        {
            // Notifications may arrive on other threads, so the call is re-posted onto the
            // dispatcher thread.
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(DataChanged));
                return;
            }
            if (!IsInitialized)
            {
                log.Info("Shutting Down - ignoring data change");
                return;
            }
            if (SuppressWaitModeTrigger)
            {
                return;
            }
            // Only accepted changes reach this point; the timestamp drives the preview timeout in
            // Downscale.
            renderCallsSinceLastDataChange = 0;
            lastDataChangedAt = DateTime.Now;
            // The first change while preview is allowed enters preview mode and always goes on to
            // restart.
            if (AllowPreviewMode && !PreviewMode)
            {
                PreviewMode = true;
                _previewModeFirstFrame = true;
            }
            else
            {
                // Otherwise a restart is needed only if, with preview allowed, the target is at
                // full resolution or the state is Idle, or, without preview, a frame exists, there
                // is no renderer yet or inline rendering is active. Example: preview on, descaling
                // 3, state Rendering, so the change is ignored and the low-resolution pass
                // continues.
                bool restart = false;
                if (AllowPreviewMode)
                {
                    if (renderTargets.Descaling == 1 || CurrentState == RenderingState.Idle)
                    {
                        restart = true;
                    }
                }
                else if (FrameAvailable || Renderer == null || _isInlineRendering)
                {
                    restart = true;
                }
                if (!restart)
                {
                    return;
                }
            }
            if (rendererApiProvider.RendererApi.SupportsRenderCancelling())
            {
                // Cluster and inline renders are not cancelled, but the statistics still restart
                // and the frame queue is told to unsubscribe on draw.
                if (Renderer != null && !_isInlineRendering && userSettings.RendererSelection != RenderingMethodEnum.Cluster)
                {
                    Renderer.Cancel(true);
                }
                _stats.Restart();
                frameQueueing.UnsubscribeOnDraw = true;
            }
            if (IsPausedAndFrameAvailable)
            {
                return;
            }
            // Debounced: the DispatcherTimer constructor overload used here starts the timer at
            // once, and each later change restarts it, so ReBeginRendering fires only after 200 ms
            // without changes.
            if (userSettings.DisplayMethod == DisplayMethodEnum.WaitMode)
            {
                if (waitModeCancelTimer == null)
                {
                    waitModeCancelTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(BlendModeDelayTimerMilliseconds), DispatcherPriority.Background, ReBeginRendering, Dispatcher);
                    return;
                }
                waitModeCancelTimer.Stop();
                waitModeCancelTimer.Start();
                return;
            }
            // Continuous display restarts at once; Manual display waits for an explicit request.
            if (userSettings.DisplayMethod == DisplayMethodEnum.Continuous)
            {
                QueueRender();
            }
        }

        /// <summary>
        /// Runs DataChanged first, then flags the next DoRender to reapply view options and
        /// invalidate, restarts the statistics and forces a motion-blur recomputation.
        /// </summary>
        public void Invalidate()
        {
            DataChanged();
            _invalidateNextFrame = true;
            _stats.Restart();
            _invalidateFrameDependentMotionBlur = true;
        }

        /// <summary>
        /// Tick handler of the wait-mode timer; stopping the timer makes each debounce fire only
        /// once.
        /// </summary>
        private void ReBeginRendering(object sender, System.EventArgs e)
        {
            VerifyAccess();
            _stats.Restart();
            waitModeCancelTimer.Stop();
            QueueRender();
        }

        /// <summary>
        /// Only an Idle driver outside inline mode moves to PreRender and posts DoRender; requests
        /// in any other state are dropped, which merges repeated requests into one pending render.
        /// </summary>
        private void QueueRender()
        {
            if (CurrentState == RenderingState.Idle && !_isInlineRendering)
            {
                CurrentState = RenderingState.PreRender;
                Dispatcher.BeginInvoke(new VoidDelegate(DoRender));
            }
        }

        /// <summary>
        /// Asks the frame queue for a frame, unless the driver is paused with a frame already
        /// available, in which case it only returns to Idle.
        /// </summary>
        private void DoQueue()
        {
            if (IsPausedAndFrameAvailable)
            {
                CurrentState = RenderingState.Idle;
                return;
            }
            frameQueueing.QueueFrame();
        }

        /// <summary>
        /// Posted by QueueRender. It returns early on shutdown, inline mode, a busy renderer, a
        /// stored exception, a pause with a frame available, or uninitialized render targets; only
        /// the last two reset the state to Idle.
        /// </summary>
        private async void DoRender()
        {
            VerifyAccess();
            if (!IsInitialized)
            {
                log.Info("Shutting down - ignoring DoRender");
                return;
            }
            if (_isInlineRendering)
            {
                return;
            }
            if (Renderer != null && Renderer.IsRendering)
            {
                log.Error("Renderer busy.");
                return;
            }
            if (_stats.Exception != null)
            {
                return;
            }
            if (IsPausedAndFrameAvailable)
            {
                CurrentState = RenderingState.Idle;
                return;
            }
            if (!renderTargets.IsInitialized)
            {
                CurrentState = RenderingState.Idle;
                return;
            }
            // The API's renderer mutex is held while batched invocations run, the renderer is
            // validated and the view options are set, and it is released before BeginRender.
            rendererApiProvider.RendererApi.RendererMutex.WaitOne();
            SuppressWaitModeTrigger = true;
            delayedBatchOperator.ExecuteInvocations();
            SuppressWaitModeTrigger = false;
            if (RendererApi.Details.SyncRenderDriverWithUIThread)
            {
                Downscale();
            }
            // The await may attempt a cluster connection; since DoRender runs on the dispatcher
            // thread, the continuation resumes there.
            await ValidateRenderer();
            _stats.FrameStarted();
            lastRenderStarted = DateTime.Now;
            if (_invalidateNextFrame)
            {
                SetViewOptions();
            }
            rendererApiProvider.RendererApi.RendererMutex.ReleaseMutex();
            // Cluster setup may have left no renderer, so the driver goes Idle instead of
            // rendering.
            if (Renderer == null)
            {
                CurrentState = RenderingState.Idle;
                return;
            }
            Renderer.BeginRender(renderTargets.NormalModeTarget, _invalidateNextFrame);
            _invalidateNextFrame = false;
            renderCallsSinceLastDataChange++;
        }

        /// <summary>
        /// Chooses the descaling factor for the next pass. Outside preview mode it is 1, and
        /// preview ends once 0.1 s have passed since the last data change.
        /// </summary>
        private void Downscale()
        {
            if (_isInlineRendering)
            {
                return;
            }
            if (PreviewMode)
            {
                if (DateTime.Now - lastDataChangedAt > previewModeTimeOut)
                {
                    PreviewMode = false;
                    renderTargets.Descaling = 1;
                    return;
                }
                // Only the first passes (fewer than 5 iterations) adapt the scale; later passes
                // keep whatever descaling was set.
                if (RendererIterations() < 5)
                {
                    if (!_previewModeFirstFrame)
                    {
                        // The frame rate is clamped to at least 1, so the target duration never
                        // divides by zero.
                        int framerate = Math.Max(userSettings.InteractiveFramerate, 1);
                        double targetFrameDuration = 1d / framerate;
                        double frameDuration = lastFrameDuration.TotalSeconds;
                        // The scale rises by 1 above 1.5 times the target duration and falls by 1
                        // below 0.4 times it, then is clamped to 2 to 6. Example: a 30 FPS target
                        // is 0.0333 s, so a 0.06 s frame exceeds 0.05 s and the scale goes from 2
                        // to 3.
                        if (frameDuration > targetFrameDuration * 1.5)
                        {
                            lastPreviewModePixelScale++;
                        }
                        if (frameDuration < targetFrameDuration * 0.4f)
                        {
                            lastPreviewModePixelScale--;
                        }
                        lastPreviewModePixelScale = MathHelpers.Clamp(lastPreviewModePixelScale, 2, 6);
                        renderTargets.Descaling = lastPreviewModePixelScale;
                    }
                    else
                    {
                        renderTargets.Descaling = lastPreviewModePixelScale;
                    }
                    _previewModeFirstFrame = false;
                }
            }
            else
            {
                renderTargets.Descaling = 1;
            }
        }

        private async System.Threading.Tasks.Task ValidateRenderer()
        {
            // Cluster mode first needs a working cluster connection, and changed cluster settings
            // are pushed before any renderer is created.
            if (userSettings.RendererSelection == RenderingMethodEnum.Cluster)
            {
                // If cluster setup fails, any running render is cancelled and nothing is created
                // or validated; DoRender then goes idle when there is no renderer.
                if (!await InitializeClusterFromUserSettings())
                {
                    Renderer?.Cancel(false);
                    return;
                }
                if (clusterSettingsChanged)
                {
                    UpdateRenderOptions();
                }
            }
            // Creates the renderer lazily. When the CPU is disabled and the GPU supports only
            // Fast, the user's method is switched to Fast before creation.
            if (Renderer == null)
            {
                _stats.Restart();
                if (!RendererApi.IsCpuEnabled() && !RendererApi.SupportsGpuAccurate() && RendererApi.SupportsGpuFast())
                {
                    userSettings.RendererSelection = RenderingMethodEnum.Fast;
                }
                Renderer = RendererApi.CreateRenderer(viewManager.SceneName, userSettings.RendererSelection, false, null);
                frameQueueing.UnsubscribeOnDraw = true;
                // DestroyRenderer detaches with the same sync check, so both must choose the same
                // FrameReady handler.
                if (RendererApi.Details.SyncRenderDriverWithUIThread)
                {
                    Renderer.FrameReady += RendererOnFrameReady;
                }
                else
                {
                    Renderer.FrameReady += QueueFrame;
                }
                Renderer.RenderEvent += RendererOnEvent;
                // Marks the options dirty so that the UpdateRenderOptions call below pushes the
                // cluster settings to the new renderer.
                RenderOptionsChanged();
                SetViewOptions();
                UpdateRenderLayer();
            }
            UpdateRenderOptions();
        }

        /// <summary>
        /// Detaches the handlers, cancels, disposes and clears the renderer, sets Idle and resets
        /// the motion blur for the next renderer; it does nothing without a renderer.
        /// </summary>
        private void DestroyRenderer()
        {
            if (Renderer != null)
            {
                if (RendererApi.Details.SyncRenderDriverWithUIThread)
                {
                    Renderer.FrameReady -= RendererOnFrameReady;
                }
                else
                {
                    Renderer.FrameReady -= QueueFrame;
                }
                Renderer.RenderEvent -= RendererOnEvent;
                Renderer.Cancel(true);
                ((IDisposable)Renderer).Dispose();
                Renderer = null;
                CurrentState = RenderingState.Idle;
                _frameDependentMotionBlur = 0f;
                _invalidateFrameDependentMotionBlur = true;
            }
        }

        /// <summary>
        /// Disconnects and forgets the cluster manager and finalizes with 0. When updateStatus is
        /// true it also reports job status 3 if the stored result was Completed, or 2 otherwise. It
        /// does nothing without a cluster manager.
        /// </summary>
        private void KillCluster(bool updateStatus = true)
        {
            if (clusterManager != null)
            {
                log.Debug("Disconnecting from existing cluster.");
                clusterManager.StatusChanged -= Handle_ClusterStatusChanged;
                clusterManager.Disconnect();
                clusterManager = null;
                boostConnectionManager.FinalizeRender(0);
                if (updateStatus)
                {
                    boostConnectionManager.UpdateRenderJobStatus(_frameReadyEventArgs != null && _frameReadyEventArgs.Result == RenderResult.Completed ? 3 : 2);
                }
            }
        }

        /// <summary>
        /// FrameReady handler when the API does not sync with the UI thread. It stores the result
        /// for the next ControlDrawing, keeps the frame queue subscribed while a successful pass is
        /// still in progress, and unsubscribes on completion, cancellation or failure.
        /// </summary>
        private void QueueFrame(object sender, Daldarix.Common.Base.Renderer.FrameReadyEventArgs e)
        {
            _frameReadyEventArgs = e;
            CurrentState = RenderingState.Idle;
            bool unsubscribeOnDraw = frameQueueing.UnsubscribeOnDraw;
            if (e.IsSuccessful && e.Result != RenderResult.Completed && e.Result != RenderResult.Cancelled)
            {
                frameQueueing.UnsubscribeOnDraw = false;
            }
            else
            {
                frameQueueing.UnsubscribeOnDraw = true;
            }
            if (rendererApiProvider.RendererApi.SupportsDownscaling())
            {
                // Downscale is posted to the dispatcher rather than called directly.
                Dispatcher.BeginInvoke(new Action(Downscale));
            }
            // A completed pass rendered with descaling other than 1 queues another pass, giving
            // Downscale a chance to return to full resolution.
            if (e.Result == RenderResult.Completed && renderTargets.Descaling != 1)
            {
                QueueRender();
            }
            // A frame is requested only when the subscription flag flipped, for example from true
            // to false when the first in-progress result arrives after a restart.
            if (unsubscribeOnDraw != frameQueueing.UnsubscribeOnDraw)
            {
                DoQueue();
            }
        }

        private void RendererOnFrameReady(object sender, Daldarix.Common.Base.Renderer.FrameReadyEventArgs e)
        {
            // Re-posts itself onto the dispatcher thread with the same sender and arguments.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<FrameReadyEventArgs>(RendererOnFrameReady), sender, e);
                return;
            }
            // Stored before the null check, so a null result also clears the stored one.
            _frameReadyEventArgs = e;
            if (e == null)
            {
                return;
            }
            if (!IsInitialized)
            {
                log.Warn("Not Initialized - ignoring frame ready");
                return;
            }
            // A cancelled pass goes Idle and is queued again straight away.
            if (e.Result == RenderResult.Cancelled)
            {
                CurrentState = RenderingState.Idle;
                QueueRender();
                return;
            }
            // A failed cluster pass maps the error code to a connection status (Lost and Failed
            // give Error, Timeout gives Timeout, Refused gives Refused, other codes leave it
            // unchanged). The cluster is then finalized, disconnected and dropped whatever the
            // code.
            if (!e.IsSuccessful && clusterManager != null && e.Exception != null)
            {
                if (e.Exception.ErrorCode == RendererErrorCodeEnum.ClusterConnectionFailed || e.Exception.ErrorCode == RendererErrorCodeEnum.ClusterConnectionLost)
                {
                    _stats.ConnectionStatus = ConnectionStatus.Error;
                }
                else if (e.Exception.ErrorCode == RendererErrorCodeEnum.ClusterConnectionTimeout)
                {
                    _stats.ConnectionStatus = ConnectionStatus.Timeout;
                }
                else if (e.Exception.ErrorCode == RendererErrorCodeEnum.ClusterConnectionRefused)
                {
                    _stats.ConnectionStatus = ConnectionStatus.Refused;
                }
                ClusterStatusChanged?.Invoke(this, new ClusterStatusEventArgs(e.Exception.ErrorCode));
                boostConnectionManager.FinalizeRender(2);
                boostConnectionManager.UpdateRenderJobStatus(1);
                clusterManager.Disconnect();
                ((IDisposable)clusterManager).Dispose();
                clusterManager.StatusChanged -= Handle_ClusterStatusChanged;
                clusterManager = null;
            }
            if (e.IsSuccessful && renderTargets != null && renderTargets.NormalModeCopy != null)
            {
                if (clusterManager != null)
                {
                    // Statistics switch to Rendering once per connection; the job status is sent
                    // only when the rendering or idle state flips, with 3 for Completed and 0
                    // otherwise.
                    if (_stats.ConnectionStatus != ConnectionStatus.Rendering)
                    {
                        _stats.ConnectionStatus = ConnectionStatus.Rendering;
                        if (ClusterStatusChanged != null && e.Exception != null)
                        {
                            ClusterStatusChanged(this, new ClusterStatusEventArgs(e.Exception.ErrorCode));
                        }
                    }
                    ClusterRenderingStatus renderingStatus = e.Result == RenderResult.Completed ? ClusterRenderingStatus.Idle : ClusterRenderingStatus.Rendering;
                    if (_clusterRenderingStatus != renderingStatus)
                    {
                        _clusterRenderingStatus = renderingStatus;
                        boostConnectionManager.SetStatus((int)_clusterRenderingStatus);
                        boostConnectionManager.UpdateRenderJobStatus(e.Result == RenderResult.Completed ? 3 : 0);
                    }
                }
                // In sync mode the target is copied only once at least one iteration exists, and
                // in the other mode always; the duration measured here feeds Downscale.
                if (RendererIterations() > 0 || !RendererApi.Details.SyncRenderDriverWithUIThread)
                {
                    renderTargets.NormalModeCopy.CopyFromRenderTarget(renderTargets.NormalModeTarget);
                    lastFrameDuration = DateTime.Now - lastRenderStarted;
                }
            }
            HandleFrameReady(e);
        }

        /// <summary>
        /// Translates renderer progress and log events into statistics, connection status and an
        /// upload progress job; nothing happens without statistics.
        /// </summary>
        private void RendererOnEvent(object sender, System.EventArgs e)
        {
            if (_stats == null)
            {
                return;
            }
            RenderProgressEventArgs progressArgs = e as RenderProgressEventArgs;
            if (progressArgs != null)
            {
                if (progressArgs.Kind == RenderProgressEventArgs.ProgressEnum.BridgeUploadState)
                {
                    _stats.Status = RenderingOptionsResource.NeurayRenderDriver_Uploading_data_for_Cluster_rendering_StatusMessage;
                    RenderProgressEventArgs.BridgeUploadStateEnum uploadState = RenderProgressEventArgs.BridgeUploadStateEnum.None;
                    // Values 0, 1 and 2 map to Started and reset the byte counters; 3, 4 and 5 map
                    // to Uploading, Finishing and Finished; any other value stays None.
                    switch ((int)progressArgs.Value)
                    {
                        case 0:
                        case 1:
                        case 2:
                            uploadState = RenderProgressEventArgs.BridgeUploadStateEnum.Started;
                            _stats.BridgeUploadTotalBytesToSend = 0;
                            _stats.BridgeUploadTotalBytesSent = 0;
                            break;
                        case 3:
                            uploadState = RenderProgressEventArgs.BridgeUploadStateEnum.Uploading;
                            break;
                        case 4:
                            uploadState = RenderProgressEventArgs.BridgeUploadStateEnum.Finishing;
                            break;
                        case 5:
                            uploadState = RenderProgressEventArgs.BridgeUploadStateEnum.Finished;
                            break;
                    }
                    // The progress job is created only once per upload and disposed when Finished
                    // arrives.
                    if (uploadState != RenderProgressEventArgs.BridgeUploadStateEnum.Finished)
                    {
                        if (boostUploadProgressState == null)
                        {
                            boostUploadProgressState = progressManager.CreateJob(RenderingOptionsResource.NRD_BoostUpload, ProgressCategories.Network);
                            boostUploadProgressMasterTask = boostUploadProgressState.CreateTask(1f, RenderingOptionsResource.NRD_BoostUpload);
                            boostUploadProgressMasterTask.SuppressSubtaskDescriptions = true;
                        }
                    }
                    else
                    {
                        boostUploadProgressMasterTask?.Dispose();
                        boostUploadProgressMasterTask = null;
                        ((IDisposable)boostUploadProgressState)?.Dispose();
                        boostUploadProgressState = null;
                    }
                    log.Info(string.Format("Boost now in upload state {0}.", uploadState));
                    _stats.BridgeUploadState = uploadState;
                    if (_stats.BridgeUploadState != RenderProgressEventArgs.BridgeUploadStateEnum.Finished)
                    {
                        _stats.ConnectionStatus = ConnectionStatus.Uploading;
                    }
                    else
                    {
                        _stats.ConnectionStatus = ConnectionStatus.Rendering;
                    }
                }
                else if (progressArgs.Kind == RenderProgressEventArgs.ProgressEnum.BridgeTotalBytesToSend)
                {
                    log.Info(string.Format("Boost in upload state {0}: TotalBytesToSend is now {1}", _stats.BridgeUploadState, progressArgs.Value));
                    _stats.BridgeUploadTotalBytesToSend = (int)progressArgs.Value;
                    // Progress is bytes sent divided by the total, clamped to 0 to 1 and sent only
                    // while the total is positive. Example: 250 of 1000 bytes gives 0.25.
                    if (_stats.BridgeUploadTotalBytesToSend > 0 && boostUploadProgressMasterTask != null)
                    {
                        boostUploadProgressMasterTask.SetProgress(MathHelpers.Clamp((float)_stats.BridgeUploadTotalBytesSent / (float)_stats.BridgeUploadTotalBytesToSend, 0f, 1f));
                    }
                }
                else if (progressArgs.Kind == RenderProgressEventArgs.ProgressEnum.BridgeTotalBytesSent)
                {
                    log.Info(string.Format("Boost in upload state {0}: TotalBytesSent is now {1}", _stats.BridgeUploadState, progressArgs.Value));
                    _stats.BridgeUploadTotalBytesSent = (int)progressArgs.Value;
                    if (_stats.BridgeUploadTotalBytesToSend > 0 && boostUploadProgressMasterTask != null)
                    {
                        boostUploadProgressMasterTask.SetProgress(MathHelpers.Clamp((float)_stats.BridgeUploadTotalBytesSent / (float)_stats.BridgeUploadTotalBytesToSend, 0f, 1f));
                    }
                }
                else if (progressArgs.Kind == RenderProgressEventArgs.ProgressEnum.Done)
                {
                    // Done clears the status text and disposes any progress job; the connection
                    // goes to Rendering unless an exception is stored.
                    _stats.Status = null;
                    _stats.Progress = 0f;
                    if (_stats.Exception == null)
                    {
                        _stats.ConnectionStatus = ConnectionStatus.Rendering;
                    }
                    boostUploadProgressMasterTask?.Dispose();
                    boostUploadProgressMasterTask = null;
                    ((IDisposable)boostUploadProgressState)?.Dispose();
                    boostUploadProgressState = null;
                }
            }
            LogEventArgs logArgs = e as LogEventArgs;
            if (logArgs != null)
            {
                if (logArgs.Level == MessageLevel.Info)
                {
                    // Info messages are matched by substring to set the connection status; other
                    // info messages leave it unchanged.
                    if (logArgs.Message.Contains("Connecting to remote"))
                    {
                        _stats.ConnectionStatus = ConnectionStatus.Connecting;
                    }
                    else if (logArgs.Message.Contains("Successfully started"))
                    {
                        _stats.ConnectionStatus = ConnectionStatus.Started;
                    }
                    else if (logArgs.Message.Contains("Removed session"))
                    {
                        _stats.ConnectionStatus = ConnectionStatus.Disconnected;
                    }
                }
                else if (logArgs.Level == MessageLevel.Error)
                {
                    // Any error message sets a failure status, and the renderer's last error is
                    // stored, which stops DoRender from starting further passes.
                    if (logArgs.Message.Contains("Timeout"))
                    {
                        _stats.ConnectionStatus = ConnectionStatus.Timeout;
                    }
                    else if (logArgs.Message.Contains("refused"))
                    {
                        _stats.ConnectionStatus = ConnectionStatus.Refused;
                    }
                    else
                    {
                        _stats.ConnectionStatus = ConnectionStatus.Error;
                    }
                    _stats.Exception = Renderer.LastError;
                }
                _stats.Message(logArgs);
            }
        }

        /// <summary>
        /// Public entry to the same cluster setup that ValidateRenderer awaits before a cluster
        /// render.
        /// </summary>
        public System.Threading.Tasks.Task<bool> ReinitializeClusterFromUserSettings()
        {
            return InitializeClusterFromUserSettings();
        }

        /// <summary>
        /// Returns true when the API has no initialized cluster support, when the manager is
        /// already connected, when the boost address is empty, or when a new connection succeeds.
        /// Returns false when the boost connection, preparation or connect fails, raising
        /// ClusterStatusChanged on every failure.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> InitializeClusterFromUserSettings()
        {
            Daldarix.Common.Interfaces.Raytrace.IRendererApi renderer = rendererApiProvider.RendererApi;
            if (renderer != null && renderer.Details.SupportsClusterRendering && renderer.IsInitialized)
            {
                if (!boostConnectionManager.Connected)
                {
                    if (!await boostConnectionManager.TryConnectAsync())
                    {
                        ClusterStatusChanged?.Invoke(this, new ClusterStatusEventArgs(RendererErrorCodeEnum.Unknown));
                        return false;
                    }
                }
                // From here the cluster manager is held even if the later steps fail to connect
                // it.
                clusterSettingsChanged = false;
                clusterManager = renderer.ClusterManager;
                // A manager that is not yet connected must first pass PrepareToRender.
                bool preparationFailed = clusterManager.Status != Daldarix.Common.Interfaces.ClusterStatus.Connected;
                if (preparationFailed)
                {
                    preparationFailed = !await boostConnectionManager.PrepareToRender();
                }
                if (preparationFailed)
                {
                    ClusterStatusChanged?.Invoke(this, new ClusterStatusEventArgs(RendererErrorCodeEnum.Unknown));
                    return false;
                }
                boostConnectionManager.UpdateCancellationAction(null);
                string boostAddress = userSettings.BoostAddress;
                if (string.IsNullOrEmpty(boostAddress))
                {
                    ClusterStatusChanged?.Invoke(this, new ClusterStatusEventArgs(RendererErrorCodeEnum.Unknown));
                    return true;
                }
                if (clusterManager.Status != Daldarix.Common.Interfaces.ClusterStatus.Connected && clusterManager.Connect(boostAddress, boostConnectionManager.DStellarPort, boostConnectionManager.GPURender))
                {
                    RenderOptionsChanged();
                    log.Debug(string.Format("Successfully connected to cluster {0} @ {1}", userSettings.ClusterUsername, userSettings.ClusterAddress));
                    // Removing before adding means repeated connections never attach the handler
                    // twice.
                    clusterManager.StatusChanged -= Handle_ClusterStatusChanged;
                    clusterManager.StatusChanged += Handle_ClusterStatusChanged;
                    ClusterStatusChanged?.Invoke(this, new ClusterStatusEventArgs(RendererErrorCodeEnum.Unknown));
                    return true;
                }
                // A failed connect unsubscribes, disposes and forgets the manager so that the next
                // render tries again from scratch.
                if (clusterManager.Status != Daldarix.Common.Interfaces.ClusterStatus.Connected)
                {
                    log.Debug(string.Format("Failed to connect to cluster {0} @ {1}", userSettings.ClusterUsername, userSettings.ClusterAddress));
                    clusterManager.StatusChanged -= Handle_ClusterStatusChanged;
                    ((IDisposable)clusterManager).Dispose();
                    clusterManager = null;
                    ClusterStatusChanged?.Invoke(this, new ClusterStatusEventArgs(RendererErrorCodeEnum.Unknown));
                    return false;
                }
            }
            return true;
        }

        private void Handle_ClusterStatusChanged(object sender, System.EventArgs e)
        {
            ClusterStatusChanged?.Invoke(this, new ClusterStatusEventArgs(RendererErrorCodeEnum.Unknown));
        }

        /// <summary>
        /// Raises the same generic status notification as Handle_ClusterStatusChanged.
        /// </summary>
        private void Handle_NodePoolChanged(object sender, System.EventArgs e)
        {
            ClusterStatusChanged?.Invoke(this, new ClusterStatusEventArgs(RendererErrorCodeEnum.Unknown));
        }
    }
}
