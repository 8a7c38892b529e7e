using System.Windows;
using System.Windows.Interop;
using Daldarix.Common.Base.Types;

namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// A UI element that shows Direct3D frames through a D3DImage.
    /// </summary>
    public interface IDrawControl
    {
        Rect PixelBounds { get; }

        int PixelWidth { get; }

        int PixelHeight { get; }

        bool IsVisible { get; }

        D3DImage D3DImage { get; }

        Int2 PixelResolution { get; }
    }
}
