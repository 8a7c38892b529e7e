namespace Daldarix.Raytrace.Drawing.Viewer.Drawing
{
    /// <summary>
    /// Meshes and textures the render display draws over the ray-traced image.
    /// </summary>
    public interface IRenderDrawingToolkit
    {
    }
}
