namespace Daldarix.UDrive.ProjectDrawing.Interfaces
{
    /// <summary>
    /// What the UI sets on a viewport's draw controller: the target area, drop-target highlight
    /// and raster accumulation.
    /// </summary>
    public interface IProjectViewDrawingControllerSettings
    {
    }
}
