using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Daldarix.Common.PlugIns.Remote
{
    /// <summary>
    /// The plug-in host's admin service, at <c>net.pipe://localhost/BSPluginHost&lt;host pid&gt;/AdminService</c>.
    /// </summary>
    [ServiceContract]
    public interface IAdminService : IPingableService
    {
        /// <summary>
        /// Loads a plug-in and starts an importer service for each loaded importer; false when it does not load.
        /// </summary>
        [OperationContract]
        bool LoadPlugin(string pluginPath);

        /// <summary>
        /// Ends the host.
        /// </summary>
        [OperationContract]
        void ShutdownHost();

        /// <summary>
        /// The address of each running importer service with the importer's friendly name.
        /// </summary>
        [OperationContract]
        Dictionary<Uri, string> GetAvailablePlugins();
    }
}
