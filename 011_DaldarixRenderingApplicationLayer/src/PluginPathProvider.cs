using System;
using System.IO;
using Daldarix.Common.Interfaces.Plugins;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// The plug-ins of the application lie in the Plugins folder beside the program, one X.plugin folder each.
    /// </summary>
    public class PluginPathProvider : IPluginPathProvider
    {
        public string PluginPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins"); }
        }

        public string PlatformConnectorPluginPath
        {
            get { return Path.Combine(PluginPath, "PlatformConnector.plugin"); }
        }
    }
}
