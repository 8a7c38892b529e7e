/*
 * Drives ProRender through a render target: each render call may first rebuild the camera tile,
 * the ray epsilon, the target buffers and the AOV bindings, and then runs a batch of single
 * iterations. Each iteration renders, flushes frame buffers and submits a queue batch that waits
 * on the AOV-ready semaphore and signals the AOV-released semaphore. On the last iteration of a
 * batch, post-processing is chained in between. Iterations, Status, LastError and _aborting are
 * shared by Render, BeginRender and Cancel. BeginRender queues the work on the render loop, and
 * Cancel only sets a flag that is checked between iterations.
 */
using System;
using System.Linq;
using System.Threading;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RprPp;
using RprStatus = FireRender.LANLETRA.RenderEngine.Core.Rpr.Status;

namespace LANLETRA.ProRender.Adapter
{
    /// <summary>
    /// This class implements a renderer for RadeonProRender backend (IRenderer).
    /// </summary>
    internal class RprRenderer : Disposable, IRenderer
    {
        #region Internal structures definition
        /// <summary>
        /// Source of the shared transaction State; BeginRender also queues its render call here.
        /// </summary>
        private readonly RprRenderLoop _renderLoop;
        private readonly RprApi _api;
        private struct Eye
        {
            public System.Numerics.Vector3 Position { get; set; }
            public System.Numerics.Vector3 Target { get; set; }
            public System.Numerics.Vector2 LensShift { get; set; }
        }

        private class StereoInfo
        {
            public Eye Left { get; set; }
            public Eye Right { get; set; }
            public System.Numerics.Vector3 Up { get; set; }
            public float Delta { get; set; }
        }
        #endregion

        /// <summary>
        /// Holds the Rpr calls, the RprPp device, queue, fences and semaphores, the logger and the
        /// name used to find sibling render targets.
        /// </summary>
        protected RprApiContext Context { get; }
        /// <summary>
        /// Current active state of the rendering subsystem.
        /// </summary>
        protected RprTransactionState State => _renderLoop.State;
        // Flag to track whether rendering has been aborted.
        private bool _aborting;
        // Indicates whether this is the first iteration in the current rendering session.
        protected bool IsFirstIteration => Iterations == 0;
        // Number of initial iterations that are considered 'interactive' (rendered one iteration per call).
        protected virtual int InteractiveIterations => 3;

        /// <summary>
        /// Index of the currently active render layer.
        /// </summary>
        protected int ActiveLayerIndex { get; private set; }
        /// <summary>
        /// Set to Rendering by Render and BeginRender, and to Idle, Stopped or Error by
        /// InternalRender according to the final status.
        /// </summary>
        public RendererStatus Status { get; private set; }

        /// <summary>
        /// Counts the iterations accepted in the current session. Invalidate resets it to 0, and it
        /// only grows after a batch ends in SUCCESS.
        /// </summary>
        public int Iterations { get; set; }
        public int RenderUpdateCount => 0;

        public RendererException LastError { get; set; }

        /// <summary>
        /// Remembers the last target passed to InternalRender; passing a different object forces
        /// invalidation.
        /// </summary>
        public IRenderTarget GetRenderTarget { get; protected set; }
        public bool IsRendering => Status == RendererStatus.Rendering;
        public event EventHandler<FrameReadyEventArgs> FrameReady;
        public event EventHandler<EventArgs> RenderEvent;
        public string Name => "ProRender";

        private bool SupportsAbortRendering => false;

        /// <summary>
        /// All three collaborators are stored as given; nothing is rendered until Render or
        /// BeginRender is called.
        /// </summary>
        public RprRenderer(RprApiContext context, RprRenderLoop renderLoop, RprApi api)
        {
            Context = context;
            _renderLoop = renderLoop;
            _api = api;
        }

        public void SetOption(string name, object value)
        {
        }

        protected void InvokeFrameReady(object sender, FrameReadyEventArgs args)
        {
            FrameReady?.Invoke(sender, args);
        }

        /// <summary>
        /// Hook for pre-render setup: binds the AOV buffers of the active layer.
        /// </summary>
        protected virtual void ActivateAOVs(LANLETRA.ProRender.Adapter.RenderTargets.RprRenderTarget target)
        {
            // Clearing first keeps AOVs bound for an earlier layer from staying attached after the
            // layer changes.
            Context.Rpr.ClearAovs();
            foreach (var layerAovPair in target.Layers[ActiveLayerIndex].AOVs)
                Context.Rpr.SetAOV(layerAovPair.Key, layerAovPair.Value.Item1);
        }

        /// <summary>
        /// Adjusts internal camera parameters based on the current tile configuration.
        /// This ensures that high-resolution tile rendering maintains correct aspect ratio, FOV, and focus.
        /// </summary>
        private void SetupTile()
        {
            // The sensor is changed on RootCamera, while the full resolution and aspect ratio come
            // from VizRootCamera, so each tile is placed relative to the whole image.
            var rotatedCam = State.RootCamera;
            var cam = State.VizRootCamera;
            var cameraAspectRatio = cam.GetAspectRatio();
            var fullResolution = cam.GetResolution();

            // Orthographic cameras keep their settings; only perspective-style cameras get a
            // tile-sized sensor and lens shift.
            if (rotatedCam.GetMode() != CameraMode.ORTHOGRAPHIC)
            {
                // Set sensor size to the tile when in split tiles mode
                var sensorSize = VizExtensions.CalculateSensorSize(State.Tile, fullResolution, cameraAspectRatio);

                // Each value is written only when it differs, so an unchanged tile sends no camera
                // updates to the renderer.
                if (rotatedCam.GetSensorSize() != sensorSize)
                    rotatedCam.SetSensorSize(sensorSize);

                // Shift tile along x and y axes to match it within the main sensor
                var lensShift = State.Tile.CalculateLensShift(fullResolution);

                if (rotatedCam.GetLensShift() != lensShift)
                    rotatedCam.SetLensShift(lensShift);
            }
        }

        /// <summary>
        /// Chooses the ray offset from the camera distance: fixed 0.01 for orthographic cameras,
        /// otherwise a value that grows with the camera's distance from the origin.
        /// </summary>
        private void SetupRayCastEpsilon()
        {
            var cam = State.RootCamera;

            if (cam.GetMode() == CameraMode.ORTHOGRAPHIC)
            {
                Context.Rpr.SetRayCastEpsilon(0.01f);
                return;
            }

            // The distance from the origin, divided by 10000, gives the blend factor; at about
            // 10000 units the factor reaches 1, and the Clamp keeps the result within [1e-5, 1e-1]
            // for any distance.
            var distanceFactor = (cam.GetPosition().Length() + 0.019998001f) / 10000f;
            var epsilon = MathExtensions.Lerp(1e-5f, 1e-1f, distanceFactor);
            Context.Rpr.SetRayCastEpsilon(epsilon.Clamp(1e-5f, 1e-1f));
        }

        /// <summary>
        /// Ensures the render target buffers and layers are correctly sized and configured.
        /// Rebuilds buffers if tile size changes or if scene state is marked dirty.
        /// </summary>
        private void SetupTarget(LANLETRA.ProRender.Adapter.RenderTargets.RprRenderTarget target, Int2 tileSize)
        {
            // Held for the whole setup so the render loop, which takes the same lock, never sees
            // half-rebuilt layers.
            lock (target.Lock)
            {
                if (target.NeedToRebuild)
                {
                    // Before this target rebuilds, the layers of every other target registered
                    // under the same context name are freed.
                    foreach (var rt in _api.RenderTargets[Context.Name].Where(t => t != target))
                        rt.FreeLayers();

                    target.RebuildLayers(tileSize);
                    target.NeedToRebuild = false;
                    // New layers have no post-processing settings yet, so the update below is
                    // forced.
                    State.PostProcessing.Dirty = true;
                }

                // AOVs only grow: with a 512x128 target and a 512x256 tile, Y is too small and the
                // AOVs are rebuilt; a smaller tile leaves them as they are.
                if (target.TileSize.X < tileSize.X || target.TileSize.Y < tileSize.Y)
                    target.RebuildAovs(tileSize);

                if (State.PostProcessing.Dirty)
                {
                    target.UpdatePostProcessing(State.PostProcessing);
                    State.PostProcessing.Dirty = false;
                }
            }
        }

        /// <summary>
        /// Passing -1 leaves the batch size to SetupInteractivity.
        /// </summary>
        public RenderResult Render(IRenderTarget iTarget, bool invalidate)
        {
            // reset the _aborting field
            _aborting = false;
            Status = RendererStatus.Rendering;
            return InternalRender(iTarget, invalidate, -1);
        }

        public RenderResult Render(IRenderTarget iTarget, bool invalidate, int iterationsPerCall)
        {
            // reset the _aborting field
            _aborting = false;
            Status = RendererStatus.Rendering;
            return InternalRender(iTarget, invalidate, iterationsPerCall);
        }

        /// <summary>
        /// Returns false if a render is already running. Status is set before queueing, so a second
        /// call made before the queued work runs is also refused.
        /// </summary>
        public bool BeginRender(IRenderTarget target, bool invalidate)
        {
            if (IsRendering)
                return false;

            _aborting = false;
            Status = RendererStatus.Rendering;
            // Runs later on the render loop; subscribers get LastError when the result is Error,
            // and the result otherwise.
            _renderLoop.EnqueueAction(() =>
            {
                var result = Render(target, invalidate);
                FrameReady?.Invoke(this,
                    result == RenderResult.Error ? new FrameReadyEventArgs(LastError) : new FrameReadyEventArgs(result));
            });
            return true;
        }

        /// <summary>
        /// Only a SUCCESS is turned into ERROR_ABORTED; other failures keep their own code.
        /// </summary>
        private void CheckIfAborted(ref RprStatus status)
        {
            //When renderer is being aborted due to factos like scene update we don't want component use its result
            if (status == RprStatus.SUCCESS && _aborting)
                status = RprStatus.ERROR_ABORTED;
        }

        protected bool CheckIfSuccess(RprStatus status)
        {
            return status == RprStatus.SUCCESS;
        }

        // Dynamically adjust iterations-per-call for low-latency interactive previews.
        protected virtual void SetupInteractivity(LANLETRA.ProRender.Adapter.RenderTargets.RprRenderTarget target, ref int iterationsPerCall)
        {
            // Only runs when the caller didn't supply a >=1 value.
            if (iterationsPerCall >= 1)
                return;

            // With InteractiveIterations at 3, Iterations 0, 1 and 2 give 1 iteration per call, 3
            // gives 16, and 4 or more gives 32.
            iterationsPerCall = Iterations < InteractiveIterations ? 1 :
                Iterations < (InteractiveIterations + 1) ? 16 : 32;

            // With LimitIterations 40 and Iterations 20, a request of 32 is cut to 20; at or past
            // the limit the result is 0 or less, and InternalRender then renders nothing.
            if (Iterations + iterationsPerCall > State.LimitIterations)
                iterationsPerCall = State.LimitIterations - Iterations;
        }

        private void Invalidate(LANLETRA.ProRender.Adapter.RenderTargets.RprRenderTarget target, bool invalidate)
        {
            var renderSize = new Int2(State.Tile.Width, State.Tile.Height);
            // Invalidation is forced on the first iteration, on dirty state, when the target needs
            // a rebuild, or when the target is smaller than the tile in either axis.
            invalidate = invalidate || IsFirstIteration || State.Dirty || target.NeedToRebuild ||
                (target.TileSize.X < renderSize.X || target.TileSize.Y < renderSize.Y);

            if (!invalidate)
                return;

            using (Context.Logger.TrackTime("RprRenderer.Invalidate"))
            {
                // The order matters: the camera and epsilon are set before the target is sized to
                // the tile, and the buffers are cleared before the AOVs of layer 0 are bound.
                Iterations = 0;
                ActiveLayerIndex = 0;
                State.Dirty = false;
                SetupTile();
                SetupRayCastEpsilon();
                SetupTarget(target, renderSize);
                target.ClearBuffers();
                ActivateAOVs(target);

                // Flush an empty submit with these semaphores to queue so they can be signaled
                foreach (var fence in Context.RprPp.Fences)
                    Context.RprPp.Queue.Signal(fence);

                // The array is pinned with fixed so the collector cannot move it while the native
                // submit reads the pointer. This empty batch signals every AOV-released semaphore.
                var pSignalSemaphores = Context.RprPp.AovsReleasedSemaphores.Select(x => x.Ptr).ToArray();
                unsafe
                {
                    fixed (IntPtr* pSignalSemaphoresFixedPtr = &pSignalSemaphores[0])
                    {
                        var submitInfo = new RprPp.RprPp.VkSubmitInfo
                        {
                            waitSemaphoreCount = 0,
                            pWaitSemaphores = IntPtr.Zero,
                            signalSemaphoreCount = (uint)pSignalSemaphores.Length,
                            pSignalSemaphores = new IntPtr(pSignalSemaphoresFixedPtr)
                        };
                        Context.RprPp.Queue.Submit(submitInfo, null);
                    }
                }
            }
        }

        protected RenderResult InternalRender(IRenderTarget iTarget, bool invalidate, int iterationsPerCall)
        {
            var status = RprStatus.SUCCESS;

            using (Context.Logger.TrackTime("RprRenderer.InternalRender"))
            {
                // A different target object counts as an invalidation even if the caller passed
                // false.
                invalidate = invalidate || !ReferenceEquals(GetRenderTarget, iTarget);
                LastError = null;
                GetRenderTarget = iTarget;

                var target = iTarget as LANLETRA.ProRender.Adapter.RenderTargets.RprRenderTarget;

                if (null == target)
                {
                    LastError = new RendererException("Invalid RenderTarget");
                    Status = RendererStatus.Error;
                    return RenderResult.Error;
                }

                // Invalidate runs first because it can reset Iterations to 0, which
                // SetupInteractivity then uses to restart with one-iteration batches.
                Invalidate(target, invalidate);
                SetupInteractivity(target, ref iterationsPerCall);

                if (iterationsPerCall > 0)
                {
                    CheckIfAborted(ref status);

                    if (CheckIfSuccess(status))
                    {
                        var pieceStatus = RprStatus.SUCCESS;

                        lock (target.Lock)
                        {
                            // Each Rpr Render call does a single iteration, so the loop count
                            // alone decides how many iterations the batch adds.
                            Context.Rpr.SetIterations(1);

                            RprPpVkFence lastFence = null;
                            for (int iteration = 0; iteration < iterationsPerCall && pieceStatus == RprStatus.SUCCESS; ++iteration)
                            {
                                CheckIfAborted(ref pieceStatus);
                                if (!CheckIfSuccess(pieceStatus))
                                {
                                    break;
                                }

                                // The slot after the renderer's current semaphore index is used;
                                // with FramesInFlight 2 and index 1, slot (1+1)%2 = 0 is chosen.
                                var curSemaphoreIndex = (Context.Rpr.GetSemaphoreIndex() + 1) %
                                                        Context.RprPp.FramesInFlight;
                                var curFence = Context.RprPp.Fences[(int)curSemaphoreIndex];
                                lastFence = curFence;
                                // Waits until the earlier submission on this slot has finished,
                                // then resets the fence so the Submit below can signal it again.
                                Context.RprPp.Device.WaitForFence(curFence, 60000000000);
                                Context.RprPp.Device.ResetFence(curFence);

                                var aovsReadySemaphore = Context.RprPp.AovsReadySemaphores[(int)curSemaphoreIndex];
                                var aovsReleasedSemaphore = Context.RprPp.AovsReleasedSemaphores[(int)curSemaphoreIndex];

                                pieceStatus = Context.Rpr.Render();

                                if (!CheckIfSuccess(pieceStatus))
                                {
                                    break;
                                }

                                pieceStatus = Context.Rpr.FlushFrameBuffersFunction();

                                if (!CheckIfSuccess(pieceStatus))
                                {
                                    break;
                                }

                                // Use AOVs as inputs, so wait for aov semaphore to be signaled
                                IntPtr waitSemaphore;
                                // Only the last iteration of a batch runs post-processing; earlier
                                // ones release the AOVs as soon as they are ready.
                                if ( iteration < iterationsPerCall - 1)
                                {
                                    waitSemaphore = aovsReadySemaphore.Ptr;
                                }
                                else
                                {
                                    // Run post processing
                                    waitSemaphore = target.RunPostProcessing(0, Iterations + iterationsPerCall, aovsReadySemaphore).Ptr;
                                }

                                // The addresses of these two locals are taken directly, since
                                // stack locals do not move during the synchronous Submit call.
                                var signalSemaphore = aovsReleasedSemaphore.Ptr;
                                unsafe
                                {
                                    var submitInfo = new RprPp.RprPp.VkSubmitInfo
                                    {
                                        waitSemaphoreCount = 1,
                                        pWaitSemaphores = new IntPtr(&waitSemaphore),
                                        signalSemaphoreCount = 1,
                                        pSignalSemaphores = new IntPtr(&signalSemaphore)
                                    };
                                    Context.RprPp.Queue.Submit(submitInfo, curFence);
                                }
                            }

                            // If the loop broke before reaching a fence, the whole queue is
                            // drained instead, so no queued work is left running when the lock is
                            // released.
                            if (lastFence == null)
                                Context.RprPp.WaitQueueIdle();
                            else
                                Context.RprPp.Device.WaitForFence(lastFence, 60000000000);

                            // The loop's status becomes the outer status, so a failed or aborted
                            // piece adds no iterations.
                            status = pieceStatus;
                            CheckIfAborted(ref status);
                            if (CheckIfSuccess(status))
                                Iterations += iterationsPerCall;
                        }
                    }
                }

                // The result comes from the outer status, which carries any failure or abort from
                // inside the loop.
                switch (status)
                {
                    case RprStatus.ERROR_ABORTED:
                        Status = RendererStatus.Stopped;
                        return RenderResult.Cancelled;

                    case RprStatus.SUCCESS:
                    {
                        // Reaching LimitIterations ends the session as Finished; below it the
                        // renderer goes Idle and expects more calls.
                        if (Iterations >= State.LimitIterations)
                        {
                            Status = RendererStatus.Stopped;
                            return RenderResult.Finished;
                        }
                        Status = RendererStatus.Idle;
                        return RenderResult.Completed;
                    }

                    // Any other status is kept in LastError, logged, and raised to RenderEvent as
                    // an error message.
                    default:
                    {
                        Status = RendererStatus.Error;
                        LastError = new RendererException($"RadeonProRender returned {status}");
                        Context.Logger.Error($"RprRenderer.InternalRender: we've got {status}");
                        RenderEvent?.Invoke(this,
                            new LogEventArgs(MessageLevel.Error, LastError.Message));
                        return RenderResult.Error;
                    }
                }
            }
        }

        public void Cancel(bool quickStop)
        {
            Cancel(quickStop, true);
        }

        /// <summary>
        /// Does nothing unless Status is Rendering. The abort flag is set only when Iterations is
        /// above 0, and it takes effect at the next check between iterations.
        /// </summary>
        public void Cancel(bool quickStop, bool wait)
        {
            if (!IsRendering)
                return; // nothing to cancel.

            Context.Logger.Info("trying to abort rendering.");
            if (Iterations > 0)
            {
                _aborting = true;

                if (quickStop && SupportsAbortRendering)
                    Context.Rpr.AbortRender();
            }

            if (wait)
            {
                // Polls once per millisecond for about 20000 attempts, then gives up and logs a
                // warning; waiting never forces the render to stop.
                var attempts = 0;
                bool isStopped = false;
                while (true)
                {
                    if (!IsRendering)
                    {
                        isStopped = true;
                        break;
                    }

                    if (attempts++ > 20000)
                    {
                        break;
                    }

                    Thread.Sleep(1);
                }

                if (isStopped)
                    Context.Logger.Info("abort rendering has finished.");
                else
                    Context.Logger.Warn("abort rendering hasn't finished.");
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing cancels with waiting, so a render in progress is given time to end first.
            if (disposing)
                Cancel(true);
            base.Dispose(disposing);
        }
    }
}
