namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
    /// <summary>
    /// Estimates how expensive the current view is to render.
    /// </summary>
    public interface IViewComplexityHeuristicAnalyzer
    {
        /// <summary>
        /// A score from 0 (cheap) upwards, at most 0.5.
        /// </summary>
        float EstimateCurrentViewComplexity();
    }
}
