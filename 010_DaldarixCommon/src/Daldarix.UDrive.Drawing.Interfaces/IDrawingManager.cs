using System.Windows.Media.Imaging;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// Draws frames with the graphics device.
    /// </summary>
    public interface IDrawingManager
    {
        /// <summary>
        /// Draws into the frame's target; isFinal is false for all but the last frame of an
        /// accumulation batch.
        /// </summary>
        void DrawFrame(BaseFrameContext frameContext, IProgressState progressState, bool isFinal = true);

        /// <summary>
        /// Draws an offscreen frame and returns it as an image; composite also draws the overlays.
        /// </summary>
        BitmapImage DrawFrameIntoBitmapImage(BaseFrameContext frameContext, bool composite, IProgressState progressState);
    }
}
