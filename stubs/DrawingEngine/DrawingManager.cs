// Stand-in for the host program's raster drawing engine: a frame is drawn by handing the program's
// device to the frame's strategy and running it; the engine's own raster scene, overlays and the
// presentation into the target image are not rebuilt, and offscreen frames come back as plain images.
using System.Windows.Media.Imaging;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.UDrive.Drawing.Interfaces;

namespace Daldarix.UDrive.DrawingEngine
{
    public class DrawingManager : IDrawingManager
    {
        private readonly IDeviceManager deviceManager;

        public DrawingManager(IDeviceManager deviceManager)
        {
            this.deviceManager = deviceManager;
        }

        public void DrawFrame(BaseFrameContext frameContext, IProgressState progressState, bool isFinal = true)
        {
            frameContext.DeviceContext = deviceManager.GetDeviceContextForTarget(frameContext.TargetImage).DeviceContext;
            frameContext.DrawingStrategy?.Draw(frameContext);
        }

        public BitmapImage DrawFrameIntoBitmapImage(BaseFrameContext frameContext, bool composite, IProgressState progressState)
        {
            DrawFrame(frameContext, progressState);
            return PlainImages.CreateBitmapImage(frameContext.TargetResolution.X, frameContext.TargetResolution.Y);
        }
    }
}
