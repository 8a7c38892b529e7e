using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// Draws the frames of one draw control when the frame queue asks it to.
    /// </summary>
    public interface IDrawController
    {
        IDrawControl DrawControl { get; }

        void SetControlTarget(IDrawControl target);

        void DoDrawing(QueueFrameType queuedFrameType, int framecount, bool doPresent, IProgressState progressState);

        void DoDrawingPresentation();
    }
}
