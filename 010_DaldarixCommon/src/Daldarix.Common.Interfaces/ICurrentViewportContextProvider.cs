using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Interfaces
{
    /// <summary>
    /// Finds the context of the viewport the user sees.
    /// </summary>
    public interface ICurrentViewportContextProvider
    {
        /// <summary>
        /// Null when no viewport is visible.
        /// </summary>
        IContext FindVisibleViewportViewContext();
    }
}
