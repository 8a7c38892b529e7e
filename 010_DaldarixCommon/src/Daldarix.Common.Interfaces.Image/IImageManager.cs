/*
 * Contract for loading an image from a file path; ImageManager implements it through GDI+
 * decoding.
 */
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.Interfaces.Image
{
    /// <summary>
    /// Loads image files.
    /// </summary>
    public interface IImageManager
    {
        Daldarix.Exchange.Imaging.Types.Image LoadImage(string path, IProgressState progressState);
    }
}
