namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
    /// <summary>
    /// Turns a render target's layers into images and stamps them.
    /// </summary>
    public interface IRenderOutputComposer
    {
    }
}
