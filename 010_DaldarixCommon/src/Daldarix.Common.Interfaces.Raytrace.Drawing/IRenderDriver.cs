namespace Daldarix.Common.Interfaces.Raytrace.Drawing
{
    /// <summary>
    /// Drives the progressive rendering of the viewport: starts, pauses and restarts renders and
    /// reports finished frames.
    /// </summary>
    public interface IRenderDriver
    {
        void Initialize(bool startPaused);

        void Shutdown();
    }
}
