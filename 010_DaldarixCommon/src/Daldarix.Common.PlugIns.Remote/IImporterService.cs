/*
 * Declares the WCF operations a client calls on one importer over a named pipe. Each call is its
 * own message, so scene trees and node data cross the process boundary as serialized values.
 * RemotePluginConsts.BINDING_IMPORTER is the binding meant for these calls.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Exceptions;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Tessellation.Types;

namespace Daldarix.Common.PlugIns.Remote
{
    /// <summary>
    /// The service the plug-in host runs for one importer, at
    /// <c>net.pipe://localhost/BSPluginHost&lt;host pid&gt;/ImporterServices/&lt;importer type name&gt;</c>.
    /// It passes the calls on to the importer (see <see cref="ISceneImporter"/>).
    /// </summary>
    [ServiceContract]
    public interface IImporterService : IPingableService
    {
        [OperationContract]
        string GetImporterTypeName();

        [OperationContract]
        List<string> GetAssemblySubfiles();

        [OperationContract]
        List<ImportWarning> GetWarningMessages();

        [OperationContract]
        SceneImporterInfo GetSceneImporterInfo();

        [OperationContract]
        Matrix34 GetCoordinateSystemMatrix();

        /// <summary>
        /// Only preLoad and Load declare LocalizedImportException as a fault. A client can catch
        /// FaultException&lt;LocalizedImportException&gt; from these two calls and from no other
        /// operation.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(LocalizedImportException))]
        bool preLoad(string filename);

        [OperationContract]
        [FaultContract(typeof(LocalizedImportException))]
        bool Load(string filename, MeshRefinementData meshRefinementData);

        [OperationContract]
        void Unload();

        [OperationContract]
        SceneNode FetchTree();

        [OperationContract]
        SceneNode FetchTreeFromConfig(string configName);

        [OperationContract]
        IDictionary<string, SceneNode> FetchRootNodeList();

        /// <summary>
        /// WCF needs each operation in a contract to have its own name, so the two FetchData
        /// overloads go on the wire as FetchDataOfNode and FetchDataOfNodes.
        /// </summary>
        [OperationContract(Name = "FetchDataOfNode")]
        SceneNodeData FetchData(SceneNode node);

        [OperationContract(Name = "FetchDataOfNodes")]
        IDictionary<SceneNodeId, SceneNodeData> FetchData(IList<SceneNode> nodes);

        [OperationContract]
        void Shutdown();
    }
}
