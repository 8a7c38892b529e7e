// Stand-in for the host program's raster drawing engine, its project file preview: the view is not
// drawn again, so the preview is a plain image of the requested size.
using System.Windows;
using System.Windows.Media.Imaging;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Thumbnail;

namespace Daldarix.UDrive.DrawingEngine
{
    public class ProjectThumbnailBuilder : IProjectThumbnailBuilder
    {
        public BitmapSource BuildProjectFileThumbnail(Size size, IProgressState progressState)
        {
            return PlainImages.Create((int)size.Width, (int)size.Height);
        }
    }
}
