using System.Drawing;
using Daldarix.Common.Image;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Image = Daldarix.Exchange.Imaging.Types.Image;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// The product's watermark, stamped on rendered images: the embedded Resources/Watermark.png (a
    /// blank placeholder), loaded when first asked for.
    /// </summary>
    public class WatermarkImage : IWatermarkImage
    {
        private Image watermark;

        public Image Watermark
        {
            get
            {
                if (watermark == null)
                {
                    using (var stream = typeof(WatermarkImage).Assembly.GetManifestResourceStream("Daldarix.Rendering.ApplicationLayer.Resources.Watermark.png"))
                    using (var bitmap = new Bitmap(stream))
                    {
                        watermark = ImageManager.FromBitmap(bitmap);
                    }
                }
                return watermark;
            }
        }
    }
}
