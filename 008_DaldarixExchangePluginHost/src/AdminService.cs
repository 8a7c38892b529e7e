/*
 * Runs the admin endpoint of the plugin host over a named pipe whose base address carries the
 * current process id. Through it a client loads plugin assemblies, lists importer endpoints and
 * asks the host to stop. After each load, every loaded importer type without an open or opening
 * host gets a new importer service, so repeated loads don't duplicate endpoints.
 * CreateAndStartService must run before clients can connect. ShutdownHost only signals the main
 * thread, which then closes the hosts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.PlugIns;
using Daldarix.Common.PlugIns.Remote;
using Daldarix.Exchange.PluginHost;
using Daldarix.Exchange.Scene.Interfaces;

namespace Daldarix.Exchange.PluginHost
{
    /// <summary>
    /// With a single instance and single concurrency, one object serves every admin call, one at a
    /// time, so LoadPlugin's check-then-create over the importer hosts is never interleaved with
    /// another admin call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
	public class AdminService : IAdminService, IPingableService
	{
		private static readonly ILog Log = LogManager.GetLogger();
		/// <summary>
		/// Set by CreateAndStartService and read by PluginHostApplication when it closes all hosts.
		/// </summary>
		internal static ServiceHost Host { get; private set; }
		
        public long Ping (long tickCount)
		{
            // Answers with this process's tick count, which lets a caller check that the host
            // responds.
            return Environment.TickCount;
		}

		public bool LoadPlugin (string pluginPath)
		{
			Log.Debug("LoadPlugin was requested: "+pluginPath);
			// A failed load returns false before any importer service is started.
			if (!PlugInStore.LoadSinglePlugin (pluginPath, true, null))
			{
				return false;
			}
			// Walks all loaded importers, not just the new one, so an earlier importer whose host
			// is no longer open or opening also gets a fresh service.
			foreach (PlugInToken importerToken in PlugInStore.GetLoadedPlugins(typeof(ISceneImporter)))
			{
			    if (ServingHosts(importerToken.Type).Any())
			    {
			        continue;
			    }
			    ImporterService.CreateAndStartNewService(importerToken.CreateInstance<ISceneImporter>());
			}
			return true;
		}

		public void ShutdownHost ()
		{
			Log.Debug("ShutdownHost was requested.");
			PluginHostApplication.Shutdown ();
		}

		public Dictionary<Uri, string> GetAvailablePlugins ()
		{
			Log.Debug("GetAvailableImporters was requested.");
			Dictionary<Uri, string> ret = new Dictionary<Uri, string> ();
			foreach (PlugInToken loadedPlugin in PlugInStore.GetLoadedPlugins(typeof(ISceneImporter)))
			{
				foreach (var serviceHost in ServingHosts(loadedPlugin.Type))
				{
					// Uses the indexer rather than Add, so a repeated URI overwrites the entry
					// instead of throwing.
					ret [serviceHost.Description.Endpoints.First().Address.Uri] = loadedPlugin.FriendlyName;
				}
			}
			return ret;
		}

		/// <summary>
		/// The open or opening hosts whose importer service holds an importer of the given type.
		/// </summary>
		private static IEnumerable<ServiceHost> ServingHosts (Type importerType)
		{
			// The type match is exact, so an importer of a derived type does not count as serving
			// its base type.
			return ImporterService.Hosts.Where(serviceHost =>
				(serviceHost.State == CommunicationState.Opened || serviceHost.State == CommunicationState.Opening)
				&& (serviceHost.SingletonInstance as ImporterService)?.Importer.GetType() == importerType);
		}

		internal static void CreateAndStartService ()
		{
			Log.Info("Starting Admin service...");
			Host = new ServiceHost (typeof(AdminService), new Uri("net.pipe://localhost/BSPluginHost"+Process.GetCurrentProcess().Id));
			Host.AddServiceEndpoint(typeof(IAdminService), RemotePluginConsts.BINDING_ADMIN, "AdminService");
			Host.Open ();
			Log.Info("Admin Service running on "+Host.Description.Endpoints.First().Address);
		}
	}
}
