using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Plugins;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.Rendering.ApplicationLayer.Contexts
{
    /// <summary>
    /// The bootstrap context part of the rendering application layer.
    /// </summary>
    public interface IMainBootstrapContext : IBootstrapBaseContext
    {
        /// <summary>
        /// Where the application's plug-ins are.
        /// </summary>
        [Provides(typeof(IPluginPathProvider))]
        PluginPathProvider PluginPathProvider { get; }
    }
}
