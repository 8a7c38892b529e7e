namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
    /// <summary>
    /// Estimates how expensive the current view is to render.
    /// </summary>
    public interface IViewComplexityHeuristicAnalyzer
    {
    }
}
