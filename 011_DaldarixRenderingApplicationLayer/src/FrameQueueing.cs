using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.UDrive.Drawing.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Queues frames for the registered draw controllers and draws them when WPF renders its next frame
    /// (CompositionTarget.Rendering), on the UI thread: frames queued from another thread are queued on
    /// the dispatcher of the thread that created it. While subscribed to WPF's frames it raises
    /// ControlDrawing on each of them; with UnsubscribeOnDraw set it unsubscribes once the queued frames
    /// are drawn, and a newly queued frame subscribes again; otherwise every registered controller is
    /// drawn on each frame.
    /// </summary>
    public class FrameQueueing : IFrameQueueing
    {
        private readonly Dictionary<IDrawController, IDrawControl> drawControllers = new Dictionary<IDrawController, IDrawControl>();
        private readonly Dictionary<IDrawController, QueueFrameType> queuedFrames = new Dictionary<IDrawController, QueueFrameType>();
        private readonly DummyProgressState progressState = new DummyProgressState();
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        private bool subscribed;
        private int frameCount;

        public bool UnsubscribeOnDraw { get; set; }

        public event EventHandler<FrameDrawArgs> ControlDrawing;

        public void QueueFrame()
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(QueueFrame));
                return;
            }
            foreach (var drawController in drawControllers.Keys.ToList())
            {
                QueueFrameFor(drawController);
            }
            Subscribe();
        }

        public void QueueFrameFor(IDrawController drawController)
        {
            QueueFrameFor(drawController, QueueFrameType.Normal);
        }

        /// <summary>
        /// A frame already queued for another reason keeps that reason over Normal.
        /// </summary>
        public void QueueFrameFor(IDrawController drawController, QueueFrameType frameType)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => QueueFrameFor(drawController, frameType)));
                return;
            }
            if (frameType != QueueFrameType.Normal || !queuedFrames.ContainsKey(drawController))
            {
                queuedFrames[drawController] = frameType;
            }
            Subscribe();
        }

        public bool IsDrawControllerPresent(IDrawController drawController)
        {
            return drawControllers.ContainsKey(drawController);
        }

        /// <summary>
        /// The controller's first frame is queued at once.
        /// </summary>
        public void RegisterDrawController(IDrawController drawController, IDrawControl drawControl)
        {
            drawControllers[drawController] = drawControl;
            QueueFrameFor(drawController, QueueFrameType.InitialDraw);
        }

        public void UnregisterDrawController(IDrawController drawController, IDrawControl drawControl)
        {
            drawControllers.Remove(drawController);
            queuedFrames.Remove(drawController);
        }

        private void Subscribe()
        {
            if (!subscribed)
            {
                CompositionTarget.Rendering += OnRendering;
                subscribed = true;
            }
        }

        /// <summary>
        /// ControlDrawing comes first, so frames its handlers queue are drawn in this pass.
        /// </summary>
        private void OnRendering(object sender, EventArgs e)
        {
            ControlDrawing?.Invoke(this, new FrameDrawArgs());
            if (!UnsubscribeOnDraw)
            {
                QueueFrame();
            }

            var frames = queuedFrames.ToList();
            queuedFrames.Clear();
            foreach (var frame in frames)
            {
                frame.Key.DoDrawing(frame.Value, frameCount, true, progressState);
            }
            foreach (var frame in frames)
            {
                frame.Key.DoDrawingPresentation();
            }
            frameCount++;

            if (UnsubscribeOnDraw && queuedFrames.Count == 0)
            {
                CompositionTarget.Rendering -= OnRendering;
                subscribed = false;
            }
        }
    }
}
