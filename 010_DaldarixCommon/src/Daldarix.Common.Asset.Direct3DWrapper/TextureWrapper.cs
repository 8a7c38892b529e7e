/*
 * Holds an image and its name for drawing, and works out the aspect ratio from that image each
 * time it is read.
 */
namespace Daldarix.Common.Asset.Direct3DWrapper
{
    using System;
    using Daldarix.Common.DataModel.Interfaces;
    using Image = Daldarix.Exchange.Imaging.Types.Image;

    /// <summary>
    /// A texture asset ready for drawing: its image and name.
    /// </summary>
    public class TextureWrapper : ITextureWrapper, IDisposable
    {
        public string Name { get; private set; }

        public Image AssetImage { get; private set; }

        public float AspectRatio
        {
            // Divides as float, so 1920 x 1080 gives about 1.778; InitializeFromImage must run
            // first.
            get { return (float)AssetImage.Width / AssetImage.Height; }
        }

        public void InitializeFromImage(Image image, string name)
        {
            AssetImage = image;
            Name = name;
        }

        public void Dispose()
        {
            // After this, AspectRatio cannot be read until InitializeFromImage runs again.
            AssetImage = null;
        }
    }
}
