namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
    /// <summary>
    /// Still images of the rendered view or of the work viewport.
    /// </summary>
    public interface IRenderSnapshotManager
    {
    }
}
