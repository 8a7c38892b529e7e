namespace Daldarix.Exchange.Imaging.Types
{
    /// <summary>
    /// An image exchanged between importers, the renderers and the display; its size is the size
    /// of its primary buffer.
    /// </summary>
    public class Image
    {
        public ImageBuffer PrimaryImageBuffer { get; set; }

        public int Width
        {
            get { return PrimaryImageBuffer.Width; }
        }

        public int Height
        {
            get { return PrimaryImageBuffer.Height; }
        }
    }
}
