using global::System.Windows;
using global::System.Windows.Media.Imaging;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.Interfaces.Thumbnail
{
    /// <summary>
    /// Draws the preview image of the project file from the current view.
    /// </summary>
    public interface IProjectThumbnailBuilder
    {
        BitmapSource BuildProjectFileThumbnail(Size size, IProgressState progressState);
    }
}
