namespace Daldarix.Common.Interfaces.Plugins
{
    /// <summary>
    /// Where an application's plug-ins are.
    /// </summary>
    public interface IPluginPathProvider
    {
        /// <summary>
        /// The folder that holds the plug-ins (one X.plugin folder each).
        /// </summary>
        string PluginPath { get; }

        /// <summary>
        /// The plug-in of the platform connector (a descriptor, an assembly or an X.plugin folder).
        /// </summary>
        string PlatformConnectorPluginPath { get; }
    }
}
