using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Interfaces.Contexts
{
    /// <summary>
    /// The base of the shell contexts: the context of the application's main window, an ancestor of
    /// the document and viewport contexts.
    /// </summary>
    public interface IShellBaseContext : IContext
    {
    }
}
