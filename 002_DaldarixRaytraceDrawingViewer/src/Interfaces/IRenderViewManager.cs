using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
    /// <summary>
    /// The renderer scene of the viewport: its names, its sample count and its environment.
    /// </summary>
    public interface IRenderViewManager
    {
        string SceneName { get; }

        string OptionsName { get; }

        IEnvironmentMapper ViewportEnvironment { get; }

        /// <summary>
        /// The number of progressive samples after which the viewport render stops.
        /// </summary>
        int GetSampleCount();
    }
}
