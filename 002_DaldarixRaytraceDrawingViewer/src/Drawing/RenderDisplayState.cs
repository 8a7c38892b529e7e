namespace Daldarix.Raytrace.Drawing.Viewer.Drawing
{
    /// <summary>
    /// What the viewport shows: the raster preview, a blend towards the ray-traced image, or the
    /// ray-traced image.
    /// </summary>
    public enum RenderDisplayState
    {
        Rastering,
        Blending,
        Rendering
    }
}
