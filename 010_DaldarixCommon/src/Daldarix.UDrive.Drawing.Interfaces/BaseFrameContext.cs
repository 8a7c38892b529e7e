using System.Windows;
using System.Windows.Interop;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// One frame for the drawing manager: where it goes (a D3DImage or an offscreen target), the
    /// strategy that draws it and its settings.
    /// </summary>
    public class BaseFrameContext
    {
        public DrawingSettings DrawingSettings { get; } = new DrawingSettings();

        public IDrawingStrategy DrawingStrategy { get; set; }

        /// <summary>
        /// False while the user is still editing, so the frame may be drawn cheaper.
        /// </summary>
        public bool FinalDraw { get; set; } = true;

        public int AccumulationFrame { get; set; }

        public AccumulationModes AccumulationMode { get; set; }

        /// <summary>
        /// The device the frame was drawn with; set by the drawing manager.
        /// </summary>
        public IDeviceContext DeviceContext { get; set; }

        public D3DImage TargetImage { get; private set; }

        public Int2 TargetResolution { get; private set; }

        public Int32Rect OffscreenRectangle { get; private set; }

        public Format OffscreenFormat { get; private set; }

        public bool IsOffscreen { get; private set; }

        /// <summary>
        /// Locks the image for the frame; the caller unlocks it once the frame is drawn.
        /// </summary>
        public void DrawIntoD3DImage(D3DImage image, Int2 resolution)
        {
            image.Lock();
            TargetImage = image;
            TargetResolution = resolution;
            IsOffscreen = false;
        }

        public void DrawIntoOffscreenTarget(Int32Rect rectangle, Format format)
        {
            OffscreenRectangle = rectangle;
            OffscreenFormat = format;
            TargetResolution = new Int2(rectangle.Width, rectangle.Height);
            IsOffscreen = true;
        }
    }
}
