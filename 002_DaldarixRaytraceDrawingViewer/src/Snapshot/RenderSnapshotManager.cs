/*
 * Produces offscreen BitmapImage snapshots through the drawing manager. Each method builds a fresh
 * frame context with a B8G8R8A8 offscreen target, creates a drawing strategy in the bridge context
 * with stereo off, initializes it with the animation currents, selections and asset accessor, and
 * hides manipulators, selections and world axes. CompositedSnapshot and Snapshot use the render
 * display strategy fed by the shared render targets and sized to the normal mode target, differing
 * only in the flag passed to DrawFrameIntoBitmapImage. DrawingSnapshot instead uses the viewport
 * strategy at a caller-given size, with no render targets assigned.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Raytrace.Drawing.Viewer.Drawing;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.UDrive.Drawing.Interfaces;
using Daldarix.UDrive.ProjectDrawing.DrawingStrategy;
using Daldarix.UDrive.ProjectDrawing.Interfaces;

namespace Daldarix.Raytrace.Drawing.Viewer.Snapshot
{
    public class RenderSnapshotManager : IRenderSnapshotManager
    {
        private readonly IDrawingManager drawingManager;
        private readonly IRenderTargets renderTargets;
        private readonly IProjectDrawingManager projectDrawingManager;
        private readonly IAnimationCurrents projectCurrents;
        private readonly IAnimationSelections projectSelections;
        private readonly IAnimationAssetAccessor assetAccessor;
        private readonly IRenderingProductSettings productSettings;

        public RenderSnapshotManager(
            IRenderTargets renderTargets,
            IProjectDrawingManager projectDrawingManager,
            IDrawingManager drawingManager,
            IAnimationSelections projectSelections,
            IAnimationCurrents projectCurrents,
            IRenderingProductSettings productSettings,
            IAnimationAssetAccessor assetAccessor)
        {
            this.renderTargets = renderTargets;
            this.assetAccessor = assetAccessor;
            this.productSettings = productSettings;
            this.projectCurrents = projectCurrents;
            this.projectSelections = projectSelections;
            this.projectDrawingManager = projectDrawingManager;
            this.drawingManager = drawingManager;
        }

        public BitmapImage CompositedSnapshot(IProgressState progressState)
        {
            var snapshotContext = new BaseFrameContext();
            // The snapshot matches the normal mode render target pixel for pixel, so a 1920 by
            // 1080 target yields a 1920 by 1080 image.
            snapshotContext.DrawIntoOffscreenTarget(new Int32Rect(0,0, renderTargets.NormalModeTarget.Width, renderTargets.NormalModeTarget.Height), Common.Interfaces.Draw.Format.B8G8R8A8);

            var snapshot = projectDrawingManager.ConstructStrategyInBridgeContext<RenderDisplayDrawingStrategy>();
            snapshot.EnableStereoVisualization = false; // because the regular render display drawing strategy may draw it in mono
            // Hands the shared render targets to the strategy before Initialize runs.
            snapshot.AssignRenderTargets(renderTargets);
            snapshot.Initialize(projectCurrents, projectSelections, assetAccessor);
            snapshotContext.DrawingStrategy = snapshot;
            // With these overlays hidden, the image holds only scene content and no editing aids.
            snapshotContext.DrawingSettings.ShowManipulators = false;
            snapshotContext.DrawingSettings.ShowSelections = false;
            snapshotContext.DrawingSettings.ShowWorldAxes = false;
            // Passing true here is the only difference from Snapshot, which passes false with
            // otherwise identical setup.
            return drawingManager.DrawFrameIntoBitmapImage(snapshotContext, true, progressState);
        }

        public BitmapImage Snapshot(IProgressState progressState)
        {
            var snapshotContext = new BaseFrameContext();
            snapshotContext.DrawIntoOffscreenTarget(new Int32Rect(0,0, renderTargets.NormalModeTarget.Width, renderTargets.NormalModeTarget.Height), Common.Interfaces.Draw.Format.B8G8R8A8);

            var snapshot = projectDrawingManager.ConstructStrategyInBridgeContext<RenderDisplayDrawingStrategy>();
            snapshot.EnableStereoVisualization = false; // because the regular render display drawing strategy may draw it in mono
            snapshot.AssignRenderTargets(renderTargets);
            snapshot.Initialize(projectCurrents, projectSelections, assetAccessor);
            snapshotContext.DrawingStrategy = snapshot;
            snapshotContext.DrawingSettings.ShowManipulators = false;
            snapshotContext.DrawingSettings.ShowSelections = false;
            snapshotContext.DrawingSettings.ShowWorldAxes = false;
            return drawingManager.DrawFrameIntoBitmapImage(snapshotContext, false, progressState);
        }

        public BitmapImage DrawingSnapshot(IProgressState progressState, Size resolution)
        {
            var snapshotContext = new BaseFrameContext();
            // The casts truncate fractional sizes, so a resolution of 640.7 by 480.9 gives a 640
            // by 480 target.
            snapshotContext.DrawIntoOffscreenTarget(new Int32Rect(0,0, (int)resolution.Width, (int)resolution.Height), Common.Interfaces.Draw.Format.B8G8R8A8);

            // The viewport strategy is used without AssignRenderTargets, so this image comes from
            // the project drawing rather than the raytraced render targets.
            var snapshot = projectDrawingManager.ConstructStrategyInBridgeContext<ViewportProjectDrawingStrategy>();
            snapshot.EnableStereoVisualization = false; // because the regular render display drawing strategy may draw it in mono
            snapshot.Initialize(projectCurrents, projectSelections, assetAccessor);
            snapshotContext.DrawingStrategy = snapshot;
            snapshotContext.DrawingSettings.ShowManipulators = false;
            snapshotContext.DrawingSettings.ShowSelections = false;
            snapshotContext.DrawingSettings.ShowWorldAxes = false;
            return drawingManager.DrawFrameIntoBitmapImage(snapshotContext, false, progressState);
        }
    }
}
