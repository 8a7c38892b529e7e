using System;

namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// Queues frames for the registered draw controllers and draws them when the UI is ready.
    /// </summary>
    public interface IFrameQueueing
    {
        /// <summary>
        /// When set, ControlDrawing stops being raised once the queued frames are drawn.
        /// </summary>
        bool UnsubscribeOnDraw { get; set; }

        event EventHandler<FrameDrawArgs> ControlDrawing;

        /// <summary>
        /// Queues a frame for every registered controller.
        /// </summary>
        void QueueFrame();

        void QueueFrameFor(IDrawController drawController);

        void QueueFrameFor(IDrawController drawController, QueueFrameType frameType);

        bool IsDrawControllerPresent(IDrawController drawController);

        void RegisterDrawController(IDrawController drawController, IDrawControl drawControl);

        void UnregisterDrawController(IDrawController drawController, IDrawControl drawControl);
    }
}
