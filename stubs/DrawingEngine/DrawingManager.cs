// Stand-in for the host program's raster drawing engine: an offscreen frame is drawn by handing the
// program's device to the frame's strategy and running it, and comes back as a plain image; the engine's
// own raster scene, overlays and the presentation into a D3DImage are not rebuilt, so a frame into a
// D3DImage is not drawn and reports no device.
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
            if (!frameContext.IsOffscreen)
            {
                return;
            }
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
