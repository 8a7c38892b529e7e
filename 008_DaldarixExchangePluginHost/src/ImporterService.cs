/*
 * Wraps one scene importer in a service with its own host, and records each host in the static
 * Hosts list that the admin service and shutdown code read. Most calls forward to the importer,
 * while preLoad and Load turn LocalizedImportException into a typed fault for the client. Trees
 * leave the process with each node's InternalData replaced by a fresh Guid kept in a per-instance
 * cache. Nodes coming back get the original objects restored before FetchData reaches the
 * importer. preLoad, Load and Unload clear the cache, so Guids handed out earlier stop resolving.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.PlugIns.Remote;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Exceptions;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Tessellation.Types;

namespace Daldarix.Exchange.PluginHost
{
	/// <summary>
	/// Raising MaxItemsInObjectGraph to int.MaxValue lets large scene trees serialize, and the
	/// single instance means all clients of one host share one cache.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true, MaxItemsInObjectGraph = int.MaxValue)]
	public class ImporterService : IImporterService, IPingableService
	{
		private static readonly ILog Log = LogManager.GetLogger();
		internal static List<ServiceHost> Hosts { get; private set; }
		internal ISceneImporter Importer { get; private set; }

		/// <summary>
		/// Maps each Guid handed out in a tree to the InternalData object it replaced.
		/// </summary>
		private readonly Dictionary<Guid, object> internalDataCache;

		static ImporterService()
		{
			Hosts = new List<ServiceHost>();
		}

		private ImporterService(ISceneImporter importer)
		{
			Importer = importer;
			internalDataCache = new Dictionary<Guid, object>();
		}

		public long Ping(long tickCount)
		{
			return Environment.TickCount;
		}

		public string GetImporterTypeName()
		{
			return Importer.GetType().Name;
		}

		public List<string> GetAssemblySubfiles()
		{
			return Importer.AssemblySubfiles;
		}

		public List<ImportWarning> GetWarningMessages()
		{
			return Importer.GetWarningMessages();
		}

		public SceneImporterInfo GetSceneImporterInfo()
		{
			Log.Debug("GetSceneImporterInfo requested.");
			return Importer.SceneImporterInfo;
		}

		public Matrix34 GetCoordinateSystemMatrix()
		{
			Log.Debug("GetCoordinateSystemMatrix requested.");
			return Importer.CoordinateSystemMatrix;
		}

		public bool preLoad(string filename)
		{
			Log.Debug("preLoad requested.");
			// After this clear, nodes fetched for an earlier file fail to resolve, and
			// RestoreInternalDataRecursive logs a warning for each of them.
			internalDataCache.Clear();
			try
			{
				return Importer.preLoad(filename);
			}
			catch (LocalizedImportException ex)
			{
				// Wrapping the exception as FaultException<LocalizedImportException> delivers it
				// to the client as a typed fault carrying the exception as detail.
				throw new FaultException<LocalizedImportException>(ex);
			}
		}

		public bool Load(string filename, MeshRefinementData meshRefinementData)
		{
			Log.Debug("Load requested.");
			internalDataCache.Clear();
			try
			{
				// Progress reports from the importer are passed to a handler that discards them.
				return Importer.Load(filename, meshRefinementData, HandleProgressDummy);
			}
			catch (LocalizedImportException ex)
			{
				throw new FaultException<LocalizedImportException>(ex);
			}
		}

		public void Unload()
		{
			Log.Debug("Unload requested.");
			internalDataCache.Clear();
			Importer.Unload();
		}

		public SceneNode FetchTree()
		{
			Log.Debug("FetchTree requested.");
			SceneNode tree = Importer.FetchTree();
			// The tree is changed in place, so the importer's own nodes keep the Guids until a
			// later FetchData restores the objects.
			RemoveInternalDataRecursive(tree);
			return tree;
		}

		public SceneNode FetchTreeFromConfig(string configName)
		{
			Log.Debug("FetchTreeFromConfig(string) requested.");
			SceneNode tree = Importer.FetchTree(configName);
			RemoveInternalDataRecursive(tree);
			return tree;
		}

		public IDictionary<string, SceneNode> FetchRootNodeList()
		{
			Log.Debug("FetchRootNodeList requested.");
			IDictionary<string, SceneNode> rootList = Importer.FetchRootNodeList();
			// First throws on an empty dictionary. Only the tree reached by climbing from the
			// first entry to its top node gets its data replaced.
			SceneNode n = rootList.Values.First();
			while (n.Parent != null)
				n = n.Parent;
			RemoveInternalDataRecursive(n);
			return rootList;
		}

		public SceneNodeData FetchData(SceneNode node)
		{
			Log.Debug("FetchData(single node) requested.");
			SceneNode n = node;
			// Restoring from the top node gives every node in the incoming tree its original data,
			// not just the requested one.
			while (n.Parent != null)
				n = n.Parent;
			RestoreInternalDataRecursive(n);
			return Importer.FetchData(node);
		}

		public IDictionary<SceneNodeId, SceneNodeData> FetchData(IList<SceneNode> nodes)
		{
			Log.Debug("FetchData(multi node) requested.");
			// The early return keeps First from throwing on an empty list.
			if (nodes.Count == 0)
				return new Dictionary<SceneNodeId, SceneNodeData>();
			SceneNode n = nodes.First();
			while (n.Parent != null)
				n = n.Parent;
			RestoreInternalDataRecursive(n);
			return Importer.FetchData(nodes);
		}

		public void Shutdown()
		{
			Log.Debug("Shutdown requested.");
			Importer.Shutdown();
		}

		internal static void CreateAndStartNewService(ISceneImporter importer)
		{
			string serviceName = importer.GetType().Name;
			ImporterService svc = new ImporterService(importer);
			Log.Info("Starting Importer Service for Type \"" + serviceName + "\"...");
			// Shares the admin base address, so the endpoint is
			// .../BSPluginHost4242/ImporterServices/<importer type name>. Because Open comes
			// before Hosts.Add, a host whose Open throws is never recorded.
			ServiceHost host = new ServiceHost(svc, new Uri("net.pipe://localhost/BSPluginHost" + Process.GetCurrentProcess().Id));
			host.AddServiceEndpoint(typeof(IImporterService), RemotePluginConsts.BINDING_IMPORTER, "ImporterServices/" + serviceName);
			host.Open();
			Hosts.Add(host);
			Log.Info("Importer service running on " + host.Description.Endpoints.First().Address);
		}

		private void HandleProgressDummy(float currentProgress, string message)
		{
			// Doesn't really make sense to report progress via the service client
		}

		private void RemoveInternalDataRecursive(SceneNode currentNode)
		{
			// Children are handled before their parent.
			foreach (SceneNode child in currentNode.Children)
			{
				RemoveInternalDataRecursive(child);
			}

			var data = currentNode.InternalData;
			Guid replacement;
			// A node whose Guid is already cached is skipped, so it keeps that Guid and the Guid
			// itself is never cached as data. For example, the first FetchTree swaps object A for
			// G1, and a second FetchTree sees G1 and leaves it.
			if (data is Guid && internalDataCache.ContainsKey((Guid) data))
			{
				return;
			}
			replacement = Guid.NewGuid();
			internalDataCache[replacement] = currentNode.InternalData;
			currentNode.InternalData = replacement;
		}

		private void RestoreInternalDataRecursive(SceneNode currentNode)
		{
			foreach (SceneNode child in currentNode.Children)
			{
				RestoreInternalDataRecursive(child);
			}
			// A Guid missing from the cache stays on the node. Null is left alone silently, and
			// any other type is only logged.
			if (currentNode.InternalData is Guid)
			{
				Guid guid = (Guid) currentNode.InternalData;
				object unused;
				if (internalDataCache.TryGetValue(guid, out unused)) 
				{
					currentNode.InternalData = internalDataCache[guid];
				}
				else
				{
					Log.Warn("Didn't find cached InternalData for " + currentNode);
				}
			}
			else
			{
				if (currentNode.InternalData != null)
				{
					Log.Warn("Found unexpected InternalData (Type " + currentNode.InternalData.GetType() +" ) in " + currentNode);
				}
			}
		}
	}
}
