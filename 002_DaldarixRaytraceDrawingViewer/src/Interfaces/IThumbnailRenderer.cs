namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
    /// <summary>
    /// Renders preview images of scene items in a scene of its own.
    /// </summary>
    public interface IThumbnailRenderer
    {
    }
}
