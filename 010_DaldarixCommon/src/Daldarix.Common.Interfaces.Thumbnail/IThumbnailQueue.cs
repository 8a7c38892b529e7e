namespace Daldarix.Common.Interfaces.Thumbnail
{
    /// <summary>
    /// Builds the previews of queued items in the background, one at a time.
    /// </summary>
    public interface IThumbnailQueue<T>
    {
    }
}
