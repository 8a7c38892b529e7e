using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Interfaces.Contexts
{
    /// <summary>
    /// The base of the bootstrap contexts: the first context of an application, created before anything
    /// else, which provides the application-wide objects (product settings, plug-in paths, ...).
    /// </summary>
    public interface IBootstrapBaseContext : IContext
    {
    }
}
