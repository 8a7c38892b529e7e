using global::System.Windows.Media.Imaging;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.Interfaces.Thumbnail
{
    /// <summary>
    /// Builds preview images of items; null when an item has no preview.
    /// </summary>
    public interface IThumbnailBuilder<T>
    {
        BitmapSource BuildThumbnail(T item, IProgressState progressState);
    }
}
