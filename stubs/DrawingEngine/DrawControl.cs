// Stand-in for the host program's viewport control: a plain WPF element that shows its D3DImage and
// whose pixel size is its laid-out size (at 96 dpi).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Daldarix.Common.Base.Types;
using Daldarix.UDrive.Drawing.Interfaces;

namespace Daldarix.UDrive.DrawingEngine
{
    public class DrawControl : Border, IDrawControl
    {
        public DrawControl()
        {
            D3DImage = new D3DImage();
            Background = new ImageBrush(D3DImage);
        }

        public D3DImage D3DImage { get; }

        public int PixelWidth => (int)ActualWidth;

        public int PixelHeight => (int)ActualHeight;

        public Rect PixelBounds => new Rect(0, 0, PixelWidth, PixelHeight);

        public Int2 PixelResolution => new Int2(PixelWidth, PixelHeight);
    }
}
