using Daldarix.Common.Base.Types;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
    /// <summary>
    /// Turns a render target's layers into images and stamps them.
    /// </summary>
    public interface IRenderOutputComposer
    {
        IComposedPixelDataList PixelDataList { get; }

        void Compose(IRenderTarget target, Int2 blpixel, Int2 trpixel);

        void ModifyPixels(Int2 blpixel, Int2 trpixel, ImageTransformerPerColor.PixelOperatorDelegate operation);

        void AddWatermark();
    }
}
