/*
 * Draws a project view into a Direct3D-backed WPF image, choosing on each frame between a
 * rasterized preview, the renderer's output, or a timed blend of the two. Project, animation,
 * selection, editing-state and user-setting events queue frames through the frame queue, and each
 * queued frame later arrives at DoDrawing. DoDrawing picks a display state from the user's display
 * method and the render statistics, builds the matching drawing strategy from the document drawing
 * context, draws, and then marks the whole image dirty. staleFrameCount, currentState and the
 * accumulation fields carry state from one call to the next. A raster frame can arm a timer that
 * later requests a supersampled accumulation pass.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.Raytrace.Drawing.Viewer.View;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.UDrive.Drawing;
using Daldarix.UDrive.Drawing.Interfaces;
using Daldarix.UDrive.ProjectDrawing.DrawingStrategy;
using Daldarix.UDrive.ProjectDrawing.Interfaces;
using Microsoft.Practices.ObjectBuilder;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Daldarix.Common.Asset.Direct3DWrapper;

namespace Daldarix.Raytrace.Drawing.Viewer.Drawing
{
    public class RenderProjectDrawingController : DispatcherObject, IDrawController, IProjectViewDrawingControllerSettings, IBuilderAware
    {
        private static readonly ILog log = LogManager.GetLogger();
        readonly IRenderTargets renderTargets;
        readonly IDrawingManager drawingManager;
        readonly IFrameQueueing frameQueueing;
        readonly IProjectDrawingManager projectDrawingManager;
        readonly IProjectCurrents projectCurrents;
        readonly IProjectDocument projectDocument;
        readonly IChanges changes;
        readonly IAnimationChanges animationChanges;
        readonly IGlobalDrawingSettings globalDrawingSettings;
        readonly IStatistics _statistics;
        readonly IRenderDrawingToolkit _renderDrawingToolkit;
        readonly IInterfaceEditingState interfaceEditingState;
        readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
        readonly IAnimationCurrents animationCurrents;
        readonly IAnimationSelections animationSelections;
        readonly IAnimationAssetAccessor animationAssetAccessor;
        readonly IComposerProductSettings productSettings;
        readonly IUserSettings userSettings;
        readonly IRendererApiProvider _rendererApiProvider;
        readonly IPartSplittingViewportData _partSplittingViewportData;
        /// <summary>
        /// Frame count of the render target at the last successful draw; -1 means none has been
        /// recorded. The rendering and blending branches compare against it to skip frames that
        /// would show nothing new.
        /// </summary>
        int staleFrameCount = -1;
        /// <summary>
        /// Kept between calls because the end of DoDrawing reads it to decide whether to queue
        /// another blending frame.
        /// </summary>
        RenderDisplayState currentState;
        IDrawControl drawControl;
        /// <summary>
        /// Raster weight during blending: 1 shows only the raster view and 0 shows only the
        /// rendered result. The blending strategy receives 1 - blendCoeff as the render weight.
        /// </summary>
        float blendCoeff = 1.0f;
        /// <summary>
        /// Set once the device context's CleaningVram event is hooked after a draw, and cleared
        /// when that context cleans swap chains or render target data. While it is false, the
        /// finally block adds no dirty rect.
        /// </summary>
        bool d3DImageBackbufferInitialized;
        /// <summary>
        /// Whether the last selection held cut planes, decals or backgrounds. Needed so that
        /// deselecting such objects still requests a clearing redraw.
        /// </summary>
        bool previouslyAnyObjectsVisibleWhenSelected;
        DispatcherTimer timedAccumulationTimer;

        /// <summary>
        /// The setter discards its value. The getter reads the draw control, so it throws while no
        /// target is set.
        /// </summary>
        public Rect ViewportTarget { get { return drawControl.PixelBounds; } set { } }
        public IDrawControl DrawControl { get { return drawControl; } }
        public bool EnableDrawing { private get; set; }
        public IBaseDataModel DropTargetHighlight { private get; set; }
        public UserMaterial DropTargetHighlightMaterial { private get; set; }
        public TextureSet DropTargetHighlightMaterialTextures { private get; set; }
        /// <summary>
        /// Index of the next accumulation sub-frame. DoDrawing adds
        /// PostMoveAccumulationFramesPerDraw to it in each accumulated raster draw.
        /// </summary>
        public int CurrentAccumulationFrame { get; set; }
        public bool NextRasterFrameUseAccumulation { get; set; }

        /// <summary>
        /// Forces the next raster draw to accumulate from a fresh start, since frame 0 selects
        /// AccumulationNew instead of summing onto earlier frames.
        /// </summary>
        public void DoManualNextRasterAccum()
        {
            NextRasterFrameUseAccumulation = true;
            CurrentAccumulationFrame = 0;
        }

        public Guid DropTargetHighlightMaterialNodeGuid { private get; set; }

        bool d3dImageHackEnabled;

        public RenderProjectDrawingController(
            IDrawingManager drawingManager,
            IFrameQueueing frameQueueing,
            IProjectDrawingManager projectDrawingManager,
            IProjectCurrents projectCurrents,
            IRenderTargets renderTargets,
            IGlobalDrawingSettings globalDrawingSettings,
            IProjectDocument projectDocument,
            IChanges changes,
            IStatistics statistics,
            IRenderDrawingToolkit renderDrawingToolkit,
            IInterfaceEditingState interfaceEditingState,
            IProjectAssetAcquisitionManager projectAssetAcquisitionManager,
            IUserSettings userSettings,
            IAnimationCurrents animationCurrents,
            IAnimationSelections animationSelections,
            IAnimationAssetAccessor animationAssetAccessor,
            IAnimationChanges animationChanges,
            IComposerProductSettings productSettings,
            IRendererApiProvider rendererApiProvider,
            IPartSplittingViewportData partSplittingViewportData)
        {
            this.renderTargets = renderTargets;
            this.userSettings = userSettings;
            this.productSettings = productSettings;
            this.animationChanges = animationChanges;
            this.animationAssetAccessor = animationAssetAccessor;
            this.animationSelections = animationSelections;
            this.animationCurrents = animationCurrents;
            this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            this.interfaceEditingState = interfaceEditingState;
            _renderDrawingToolkit = renderDrawingToolkit;
            _statistics = statistics;
            this.projectDocument = projectDocument;
            this.changes = changes;
            this.projectCurrents = projectCurrents;
            this.projectDrawingManager = projectDrawingManager;
            this.frameQueueing = frameQueueing;
            this.drawingManager = drawingManager;
            this.globalDrawingSettings = globalDrawingSettings;
            _rendererApiProvider = rendererApiProvider;
            _partSplittingViewportData = partSplittingViewportData;
            // These two global drawing settings are forced off for every controller that gets
            // constructed, whatever they held before.
            globalDrawingSettings.EnableBandingRemovalNoise = false;
            globalDrawingSettings.EnableImageMemoryConservationMode = false;
            EnableDrawing = true;
            d3dImageHackEnabled = true;
        }

        /// <summary>
        /// IBuilderAware callback run by ObjectBuilder after construction. Event hooks go here
        /// instead of the constructor, and OnTearingDown removes exactly the same set.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            ListenToProjectDocumentChanges();
            userSettings.PropertyChanged += UserSettingsPropertyChanged;
        }

        public void OnTearingDown()
        {
            StopListeningToProjectDocumentChanges();
            userSettings.PropertyChanged -= UserSettingsPropertyChanged;
        }

        /// <summary>
        /// The order differs by case. When clearing the target, it detaches first so the queue is
        /// unregistered with the old control. When setting a target, it assigns first so
        /// registration receives the new control. If the controller is already registered,
        /// AttachToFrameQueueing returns early and does not pass the new control to the queue.
        /// </summary>
        public void SetControlTarget(IDrawControl target)
        {
            if (target == null)
            {
                DetachFromFrameQueueing();
                drawControl = target;
            }
            else
            {
                drawControl = target;
                AttachToFrameQueueing();
            }
        }

        /// <summary>
        /// Called by the frame queue for each queued frame. Nearly every path reads drawControl, so
        /// a target must be set before frames arrive.
        /// </summary>
        public void DoDrawing(QueueFrameType queuedFrameType, int framecount, bool doPresent, IProgressState progressState)
        {
            if (!EnableDrawing)
                return;

            // A zero-sized or invisible control gives nothing to present, so the draw is dropped
            // here with no lock or unlock on the image.
            if (drawControl.PixelWidth <= 0 || drawControl.PixelHeight <= 0 || !drawControl.IsVisible)
            {
                System.Console.Out.WriteLine("Zero-sized or hidden control. Ignoring draw.");
                return;
            }

            // FinalDraw is false while the interface is in an editing state. Editing-state changes
            // also queue a frame, so the flag is refreshed when editing ends.
            var drawingContext = new BaseFrameContext { FinalDraw = !interfaceEditingState.IsEditing };
            drawingContext.DrawIntoD3DImage(drawControl.D3DImage, drawControl.PixelResolution);

            // The render target copy is read once here and used by every branch for the
            // stale-frame checks.
            var copiedRenderTarget = renderTargets.NormalModeCopy;

            // Part-splitting viewports force raster display whatever DisplayMethod says.
            if (userSettings.DisplayMethod == DisplayMethodEnum.Raster || _partSplittingViewportData.Enabled)
            {
                currentState = RenderDisplayState.Rastering;
            }
            else if (userSettings.DisplayMethod == DisplayMethodEnum.HardwareAccelerated && _rendererApiProvider.RendererApi.SupportsBlendAccelerationMode())
            {
                // Seconds since the renderer last restarted decide the state. For example, with
                // DisplayBlendStartTime 2 and DisplayBlendEndTime 4, at s = 1 it rasters, at s = 3
                // it blends, and at s = 5 it shows the render, provided more than one valid frame
                // exists.
                var t = System.DateTime.Now - _statistics.TimeOfLastRestart;
                var s = t.TotalSeconds;
                // The second clause skips blending for render layers that do not accumulate: one
                // valid frame is enough to switch straight to the rendered result.
                if ((s > userSettings.DisplayBlendEndTime && _statistics.FrameSinceLastRestart > 1 && _statistics.FrameValid) ||
                    (!RenderDriver.IsAccumulatingRenderLayer(userSettings.RenderLayer) && _statistics.FrameSinceLastRestart > 0 && _statistics.FrameValid))
                {
                    currentState = RenderDisplayState.Rendering;
                    blendCoeff = 0.0f;
                }
                else if (s > userSettings.DisplayBlendStartTime && _statistics.FrameSinceLastRestart > 1 && _statistics.FrameValid)
                {
                    currentState = RenderDisplayState.Blending;
                    // Falls linearly from 1 at the blend start time to 0 at the end. With start 2,
                    // end 4 and s = 3, blendCoeff is 1 - 1/2 = 0.5.
                    blendCoeff = 1.0f - (float)(s - userSettings.DisplayBlendStartTime) / (userSettings.DisplayBlendEndTime - userSettings.DisplayBlendStartTime);
                }
                else
                {
                    currentState = RenderDisplayState.Rastering;
                }
            }
            else
            {
				// Any other display method shows only the renderer's output. Without a valid
				// frame, it returns before the try block, so the image is neither marked dirty nor
				// unlocked.
				currentState = RenderDisplayState.Rendering;
                if (_statistics.FrameSinceLastRestart == 0 || !_statistics.FrameValid)
                {
                    return;
                }
            }

            try
            {
                var accumulateThisFrame = false;
                if (currentState == RenderDisplayState.Rendering)
                {
                    // Leaving raster display cancels any pending accumulation timer and restarts
                    // the count, so a later raster phase does not resume an old accumulation.
                    CancelDelayedAccumulatedRaster();
                    CurrentAccumulationFrame = 0;
                    if (copiedRenderTarget == null || copiedRenderTarget.FrameCount < 0)
                    {
                        return;
                    }
                    else if (copiedRenderTarget.FrameCount == staleFrameCount &&
                            queuedFrameType != QueueFrameType.SelectionChangedWithVisibleObjects &&
                            queuedFrameType != QueueFrameType.SelectionChanged &&
                            queuedFrameType != QueueFrameType.InitialDraw)
                    {
                        return;
                    }

                    drawingContext.DrawingSettings.EnableWhiteBalance = false;
                    drawingContext.DrawingSettings.ShowWorldAxes = false;

                    // Reset before the strategy is built, so if building throws, the next call
                    // does not treat this frame count as already shown.
                    staleFrameCount = -1;

                    var displayStrategy = BuildRenderDisplayDrawingStrategy();
                    displayStrategy.FrameType = queuedFrameType;
                    displayStrategy.AssignRenderTargets(renderTargets);
                    displayStrategy.Initialize(animationCurrents, animationSelections, animationAssetAccessor);
                    drawingContext.DrawingStrategy = displayStrategy;
                    if (copiedRenderTarget != null)
                    {
                        staleFrameCount = copiedRenderTarget.FrameCount;
                    }
                }
                else if (currentState == RenderDisplayState.Blending)
                {
                    // Any return inside the try block still runs the finally block below, which
                    // marks the image dirty if initialized and unlocks it.
                    CancelDelayedAccumulatedRaster();
                    CurrentAccumulationFrame = 0;
                    // Unlike the rendering branch, blending makes no exception for selection
                    // changes. An unchanged frame count always skips the draw and queues another
                    // frame to retry, as the end of the method does after a blended draw.
                    if (copiedRenderTarget == null || copiedRenderTarget.FrameCount < 0 || copiedRenderTarget.FrameCount == staleFrameCount)
                    {
                        frameQueueing.QueueFrameFor(this);
                        return;
                    }

                    drawingContext.DrawingSettings.EnableWhiteBalance = false;
                    drawingContext.DrawingSettings.ShowWorldAxes = false;
                    // Unlike the rendering branch, blending and raster draw scene overlays from
                    // the current assets. Relevant assets are therefore acquired before each such
                    // frame.
                    LoadAssetsFromCurrents(new DummyProgressState());
                    staleFrameCount = -1;

                    var displayStrategy = BuildRenderBlendingDisplayStrategy();
                    displayStrategy.FrameType = queuedFrameType;
                    // Passes the render weight, so with blendCoeff 0.25 the rendered result is
                    // weighted 0.75.
                    displayStrategy.AssignRenderTextures(renderTargets, 1.0f - blendCoeff);
                    displayStrategy.Initialize(animationCurrents, animationSelections, animationAssetAccessor);
                    drawingContext.DrawingStrategy = displayStrategy;
                    var settings = productSettings.FeatureSettings;
                    drawingContext.DrawingSettings.ShowCameras = settings.SupportsAnimation;
                    drawingContext.DrawingSettings.ShowLights = settings.SupportsAnimation;
                    drawingContext.DrawingSettings.ShowAnimationPath = settings.SupportsAnimation;

                    if (copiedRenderTarget != null)
                    {
                        staleFrameCount = copiedRenderTarget.FrameCount;
                    }
                }
                else
                {
                    // White balance is applied only to raster frames. Camera, light, animation
                    // path and physics path overlays follow the product's feature settings.
                    drawingContext.DrawingSettings.EnableWhiteBalance = true;
                    LoadAssetsFromCurrents(new DummyProgressState());
                    var displayStrategy = BuildRasterDisplayStrategy();
                    displayStrategy.FrameType = queuedFrameType;
                    displayStrategy.Initialize(animationCurrents, animationSelections, animationAssetAccessor);
                    drawingContext.DrawingStrategy = displayStrategy;
                    var settings = productSettings.FeatureSettings;
                    drawingContext.DrawingSettings.ShowCameras = settings.SupportsAnimation;
                    drawingContext.DrawingSettings.ShowLights = settings.SupportsAnimation;
                    drawingContext.DrawingSettings.ShowAnimationPath = settings.SupportsAnimation;
                    drawingContext.DrawingSettings.ShowPhysicsPath = settings.SupportsPhysics;
                    // Recording the frame count here means a later switch to rendering waits for a
                    // newer render frame.
                    if (copiedRenderTarget != null)
                    {
                        staleFrameCount = copiedRenderTarget.FrameCount;
                    }
                    _statistics.RasterFrameDrawn();
                    // The flag is consumed by one raster frame. Set by DoManualNextRasterAccum or
                    // the accumulation timer, it is cleared before use so later raster frames go
                    // back to plain drawing.
                    accumulateThisFrame = NextRasterFrameUseAccumulation;
                    NextRasterFrameUseAccumulation = false;
                    if (!accumulateThisFrame)
                    {
                        // A plain raster frame, such as one during camera movement, restarts the
                        // count and re-arms the delay. Accumulation therefore begins only once
                        // frames stop arriving for the configured delay.
                        if (globalDrawingSettings.EnablePostMoveAccumulation)
                        {
                            CurrentAccumulationFrame = 0;
                            StartTimerForAccumulatedRaster();
                        }
                    }
                    else if (globalDrawingSettings.EnablePostMoveAccumulation &&
                        (CurrentAccumulationFrame + globalDrawingSettings.PostMoveAccumulationFramesPerDraw) < globalDrawingSettings.PostMoveAccumulationFrameCount)
                    {
                        StartTimerForAccumulatedRaster();
                    }
                }

                if (!accumulateThisFrame)
                {
                    drawingManager.DrawFrame(drawingContext, progressState);
                }
                else
                {
	                // Each accumulated draw renders a batch of FramesPerDraw supersampled
	                // sub-frames. The first sub-frame overall starts a new accumulation, and later
	                // ones sum onto it.
	                drawingContext.DrawingSettings.SuperSamplingOn = true;
                    int totalAccumulationFrames = CurrentAccumulationFrame + globalDrawingSettings.PostMoveAccumulationFramesPerDraw;
                    while (CurrentAccumulationFrame < totalAccumulationFrames)
                    {
                        // Each sub-frame reports progress as its one-based index out of FrameCount
                        // + 1.
                        using (progressState.CreateTask(CurrentAccumulationFrame + 1, globalDrawingSettings.PostMoveAccumulationFrameCount + 1))
                        {
                            drawingContext.AccumulationFrame = CurrentAccumulationFrame;
                            drawingContext.AccumulationMode = CurrentAccumulationFrame == 0 ? AccumulationModes.AccumulationNew : AccumulationModes.AccumulationSum;
                            // The final argument is true only for the last sub-frame of this
                            // batch.
                            drawingManager.DrawFrame(drawingContext, progressState, CurrentAccumulationFrame == (totalAccumulationFrames - 1));
                        }
                        CurrentAccumulationFrame++;
                    }
                }

                // The device context is known only after a draw. The CleaningVram hook is added
                // once, and re-added after a cleanup resets the flag.
                if (!d3DImageBackbufferInitialized && drawingContext.DeviceContext != null)
                {
                    drawingContext.DeviceContext.CleaningVram += DeviceContextCleaningVram;
                    d3DImageBackbufferInitialized = true;
                }
            }
            finally
            {
                // Marking the full image dirty makes WPF pick up the new back buffer contents.
                // DelayInvokeAnotherAddDirtyRectHack then adds a second full dirty rect shortly
                // afterward.
                if (d3DImageBackbufferInitialized)
                {
                    drawControl.D3DImage.Lock();
                    drawControl.D3DImage.AddDirtyRect(new System.Windows.Int32Rect(0, 0, drawControl.D3DImage.PixelWidth, drawControl.D3DImage.PixelHeight));
                    if (d3dImageHackEnabled)
                    {
                        DelayInvokeAnotherAddDirtyRectHack();
                    }
                }

                drawControl.D3DImage.Unlock();
            }

            // Blending must keep advancing the blend weight over time, so every blended draw
            // queues its own next frame until the state leaves Blending.
            if (currentState == RenderDisplayState.Blending)
            {
                frameQueueing.QueueFrameFor(this);
            }
         }

        /// <summary>
        /// The delay setting is in seconds, so 0.5 becomes 500 ms. The timer is created lazily on
        /// this object's dispatcher. It is stopped and restarted on every call so the countdown
        /// begins again from now.
        /// </summary>
        void StartTimerForAccumulatedRaster()
        {
            if (timedAccumulationTimer == null)
            {
                timedAccumulationTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(globalDrawingSettings.PostMoveAccumulationTimeDelay * 1000.0f), DispatcherPriority.Background, DoAccumulatedRaster, Dispatcher);
            }
            CancelDelayedAccumulatedRaster();
            timedAccumulationTimer.Interval = TimeSpan.FromMilliseconds(globalDrawingSettings.PostMoveAccumulationTimeDelay * 1000.0f);
            timedAccumulationTimer.Start();
        }

        /// <summary>
        /// Stopping first makes the timer one-shot. The queued frame then runs DoDrawing, which
        /// consumes the flag in the raster branch, provided the state is still Rastering.
        /// </summary>
        void DoAccumulatedRaster(object sender, EventArgs args)
        {
            timedAccumulationTimer.Stop();
            NextRasterFrameUseAccumulation = true;
            frameQueueing.QueueFrameFor(this);
        }

        void CancelDelayedAccumulatedRaster()
        {
            if (timedAccumulationTimer != null && timedAccumulationTimer.IsEnabled)
            {
                timedAccumulationTimer.Stop();
            }
        }

        /// <summary>
        /// Each builder re-initializes the document drawing context for the current control. It
        /// returns null when the context's parent is not a device adapter context. The raster
        /// strategy is the only one given the drop target visualizer.
        /// </summary>
        ViewportProjectDrawingStrategy BuildRasterDisplayStrategy()
        {
            var docContext = projectDrawingManager.InitializeDocumentDrawingContextForDrawControl(drawControl);
            var deviceAdapterContext = docContext.Parent as IDeviceAdapterContext;
            if (deviceAdapterContext == null)
                return null;

            return new ViewportProjectDrawingStrategy(docContext.DocumentContextProvider,
                                                docContext.CameraVisualization,
                                                docContext.CameraUser,
                                                deviceAdapterContext.DeviceContext.GlobalDrawingSettings,
                                                docContext.LightUser,
                                                docContext.SceneUser,
                                                docContext.DecalUser,
                                                docContext.DropTargetVisualizer,
                                                docContext.ModelVisualization,
                                                docContext.LightVisualization,
                                                docContext.AnimationVisualizer,
                                                deviceAdapterContext.ToolKit,
                                                docContext.ModelSceneIDMapping,
                                                docContext.ModelGroundShadowIDMapping,
                                                docContext.PhysicsPathVisualizer,
                                                docContext.CutPlaneVisualizer,
                                                docContext.CutPlaneUser);
        }

        /// <summary>
        /// Same pattern as the raster builder. The blending strategy also takes the post-processing
        /// pass generator and the renderer drawing toolkit.
        /// </summary>
        RenderBlendingDisplayDrawingStrategy BuildRenderBlendingDisplayStrategy()
        {
            var docContext = projectDrawingManager.InitializeDocumentDrawingContextForDrawControl(drawControl);
            var deviceAdapterContext = docContext.Parent as IDeviceAdapterContext;
            if (deviceAdapterContext == null)
                return null;

            return new RenderBlendingDisplayDrawingStrategy(docContext.DocumentContextProvider, docContext.SceneUser, docContext.LightUser,
                                                            docContext.ModelVisualization, docContext.ModelSceneIDMapping,
                                                            docContext.ModelGroundShadowIDMapping, deviceAdapterContext.ToolKit,
                                                            docContext.LightVisualization, docContext.CameraUser,
                                                            deviceAdapterContext.DeviceContext.GlobalDrawingSettings,
                                                            docContext.CameraVisualization,
                                                            docContext.BackgroundUser, _renderDrawingToolkit, docContext.DecalUser, docContext.AnimationVisualizer,
                                                            docContext.PhysicsPathVisualizer,
                                                            deviceAdapterContext.PostProcessingPassGenerator,
                                                            docContext.CutPlaneUser,
                                                            docContext.CutPlaneVisualizer);
        }

        /// <summary>
        /// Same pattern again, with the smallest set of scene users and visualizers of the three
        /// builders.
        /// </summary>
        RenderDisplayDrawingStrategy BuildRenderDisplayDrawingStrategy()
        {
            var docContext = projectDrawingManager.InitializeDocumentDrawingContextForDrawControl(drawControl);
            var deviceAdapterContext = docContext.Parent as IDeviceAdapterContext;
            if (deviceAdapterContext == null)
                return null;

            return new RenderDisplayDrawingStrategy(docContext.DocumentContextProvider, docContext.SceneUser, docContext.LightUser,
                                                    docContext.ModelVisualization, docContext.ModelSceneIDMapping,
                                                    docContext.ModelGroundShadowIDMapping, deviceAdapterContext.ToolKit,
                                                    docContext.LightVisualization, docContext.CameraUser,
                                                    deviceAdapterContext.DeviceContext.GlobalDrawingSettings,
                                                    docContext.CameraVisualization,
                                                    docContext.BackgroundUser, _renderDrawingToolkit, docContext.DecalUser,
                                                    docContext.CutPlaneVisualizer,
                                                    docContext.CutPlaneUser);
        }

        /// <summary>
        /// Only swap chain or render target cleanup invalidates the image's back buffer. In that
        /// case the flag is cleared and this handler unhooks itself, so the next successful draw
        /// hooks the current context again.
        /// </summary>
        void DeviceContextCleaningVram(object sender, CleaningVramEventArgs e)
        {
            if (e.CleanSwapChains || e.CleanRenderTargetData)
            {
                d3DImageBackbufferInitialized = false;
                if (sender is IDeviceContext deviceContext)
                {
                    deviceContext.CleaningVram -= DeviceContextCleaningVram;
                }
            }
        }

        /// <summary>
        /// Acquires assets for the current project selection with a progress state that is not
        /// connected to the caller's.
        /// </summary>
        void LoadAssetsFromCurrents(IProgressState progressState)
        {
            projectAssetAcquisitionManager.AcquireRelevantAssets(projectCurrents, false, progressState);
        }

        /// <summary>
        /// Left empty, so the frame queue's presentation step does nothing for this controller.
        /// Presentation happens through the dirty rects in DoDrawing.
        /// </summary>
        public void DoDrawingPresentation()
        {
        }

        /// <summary>
        /// Skips registration when no queue exists or this controller is already registered, so
        /// repeated attaches do not register it twice.
        /// </summary>
        void AttachToFrameQueueing()
        {
            if (frameQueueing == null)
                return;
            if (frameQueueing.IsDrawControllerPresent(this))
                return;
            frameQueueing.RegisterDrawController(this, drawControl);
        }

        /// <summary>
        /// Checks registration first, so detaching a controller that was never attached does
        /// nothing.
        /// </summary>
        void DetachFromFrameQueueing()
        {
            if (frameQueueing != null && frameQueueing.IsDrawControllerPresent(this))
            {
                frameQueueing.UnregisterDrawController(this, drawControl);
            }
        }

        void QueueFrame(object sender, EventArgs e)
        {
            frameQueueing.QueueFrameFor(this);
        }

        /// <summary>
        /// A clearing frame type is requested if the new selection or the previous one holds cut
        /// planes, decals or backgrounds. For example, selecting a decal gives
        /// SelectionChangedWithVisibleObjects. Then selecting a plain model still gives that type,
        /// because the decal was previously selected. Selecting another plain model after that
        /// gives SelectionChanged.
        /// </summary>
        void SelectionChanged_QueueFrame(object sender, EventArgs e)
        {
            var anyObjectsVisibleWhenSelected = animationSelections.Any(d => d is ICutPlaneDataModel || d is IDecalDataModel || d is IBackgroundDataModel);
            var renderLayerNeedsClear = anyObjectsVisibleWhenSelected || previouslyAnyObjectsVisibleWhenSelected;
            previouslyAnyObjectsVisibleWhenSelected = anyObjectsVisibleWhenSelected;
            frameQueueing.QueueFrameFor(this, renderLayerNeedsClear ? QueueFrameType.SelectionChangedWithVisibleObjects : QueueFrameType.SelectionChanged);
        }

        /// <summary>
        /// Every change source below ends in a queued frame. The list must stay in step with
        /// StopListeningToProjectDocumentChanges, or teardown leaves handlers attached.
        /// </summary>
        void ListenToProjectDocumentChanges()
        {
            projectCurrents.CurrentsChanged += QueueFrame;
            projectDocument.Initialized += QueueFrame;
            changes.ReferenceAdded += ProjectChanges_RefAdded;
            changes.ReferenceRemoved += ProjectChanges_RefRemoved;
            changes.PropertyChanged += ChangesPropertyChanged;
            animationChanges.ReferenceAdded += Changes_RefAddedRemoved;
            animationChanges.ReferenceRemoved += Changes_RefAddedRemoved;
            animationChanges.PropertyChanged += ChangesPropertyChanged;
            animationSelections.SelectionChanged += SelectionChanged_QueueFrame;
            interfaceEditingState.PropertyChanged += InterfaceEditingStatePropertyChanged;
        }

        void StopListeningToProjectDocumentChanges()
        {
            projectCurrents.CurrentsChanged -= QueueFrame;
            projectDocument.Initialized -= QueueFrame;
            changes.ReferenceAdded -= ProjectChanges_RefAdded;
            changes.ReferenceRemoved -= ProjectChanges_RefRemoved;
            changes.PropertyChanged -= ChangesPropertyChanged;
            animationChanges.ReferenceAdded -= Changes_RefAddedRemoved;
            animationChanges.ReferenceRemoved -= Changes_RefAddedRemoved;
            animationChanges.PropertyChanged -= ChangesPropertyChanged;
            animationSelections.SelectionChanged -= SelectionChanged_QueueFrame;
            interfaceEditingState.PropertyChanged -= InterfaceEditingStatePropertyChanged;
        }

        /// <summary>
        /// For data references, assets for the new referent are acquired before the frame is
        /// queued, so the redraw can find them.
        /// </summary>
        void ProjectChanges_RefAdded(object sender, Common.DataModel.Project.ReferenceAddedEventArgs e)
        {
            if (e.IsDataReference && e.Referent != null)
            {
                projectAssetAcquisitionManager.AcquireRelevantAssets(e.Referent, false, null, new DummyProgressState());
            }
            frameQueueing.QueueFrameFor(this);
        }

        void ProjectChanges_RefRemoved(object sender, Common.DataModel.Project.ReferenceRemovedEventArgs e)
        {
            frameQueueing.QueueFrameFor(this);
        }

        void Changes_RefAddedRemoved(object sender, EventArgs e)
        {
            frameQueueing.QueueFrameFor(this);
        }

        void ChangesPropertyChanged(object sender, Common.DataModel.Project.DataModelPropertyChangedEventArgs e)
        {
            frameQueueing.QueueFrameFor(this);
        }

        void InterfaceEditingStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            frameQueueing.QueueFrameFor(this);
        }

        /// <summary>
        /// Only DisplayMethod changes trigger a redraw, matched by its property name as a string,
        /// so a renamed property would no longer match.
        /// </summary>
        void UserSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayMethod")
            {
                frameQueueing.QueueFrameFor(this);
            }
        }

        /// <summary>
        /// A zero-interval Background-priority timer on the current dispatcher fires once after
        /// pending higher-priority work, adds another full dirty rect under its own lock, and then
        /// stops itself. The null checks cover the control being cleared in the meantime.
        /// </summary>
        void DelayInvokeAnotherAddDirtyRectHack()
        {
            var timer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher.CurrentDispatcher);
            timer.Interval = TimeSpan.Zero;
            timer.Tick += (a, b) =>
                          {
                              if (drawControl != null)
                              {
	                              if (drawControl.D3DImage != null)
	                              {
	                                  drawControl.D3DImage.Lock();
	                                  drawControl.D3DImage.AddDirtyRect(new System.Windows.Int32Rect(0, 0, drawControl.D3DImage.PixelWidth, drawControl.D3DImage.PixelHeight));
	                                  drawControl.D3DImage.Unlock();
	                              }
                              }
                              timer.Stop();
                          };
            timer.Start();
        }
    }
}
