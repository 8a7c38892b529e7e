namespace Daldarix.Raytrace.Drawing.Viewer.View
{
    /// <summary>
    /// Where the render driver is in its cycle.
    /// </summary>
    public enum RenderingState
    {
        NotReady,
        Idle,
        PreRender,
        Rendering,
        PostRender
    }
}
