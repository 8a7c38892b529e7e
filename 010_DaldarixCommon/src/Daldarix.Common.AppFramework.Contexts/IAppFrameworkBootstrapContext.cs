using Daldarix.Common.Interfaces.Contexts;

namespace Daldarix.Common.AppFramework.Contexts
{
    /// <summary>
    /// The bootstrap context part of the application framework.
    /// </summary>
    public interface IAppFrameworkBootstrapContext : IBootstrapBaseContext
    {
    }

    /// <summary>
    /// The bootstrap context part that the application framework shares with every product.
    /// </summary>
    public interface IAppFrameworkBootstrapContextCommon : IBootstrapBaseContext
    {
    }
}
