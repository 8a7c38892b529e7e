using System;
using System.Collections.Generic;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Tessellation.Types;

namespace Daldarix.Exchange.Scene.Interfaces
{
    /// <summary>
    /// An importer plug-in: reads one file at a time into a tree of <see cref="SceneNode"/>s and hands out the
    /// data of its nodes.
    /// </summary>
    public interface ISceneImporter
    {
        /// <summary>
        /// The other files that the file given to <see cref="preLoad"/> or <see cref="Load"/> refers to.
        /// </summary>
        List<string> AssemblySubfiles { get; }

        SceneImporterInfo SceneImporterInfo { get; }

        /// <summary>
        /// Maps the file's coordinate system to the client's.
        /// </summary>
        Matrix34 CoordinateSystemMatrix { get; }

        /// <summary>
        /// The warnings of the last load.
        /// </summary>
        List<ImportWarning> GetWarningMessages();

        /// <summary>
        /// Looks at a file before loading it (and finds its sub-files). Throws a
        /// <see cref="Exceptions.LocalizedImportException"/> for a file it cannot take.
        /// </summary>
        bool preLoad(string filename);

        /// <summary>
        /// Reads the file, reporting progress (0..1, message). Throws a
        /// <see cref="Exceptions.LocalizedImportException"/> for a broken file.
        /// </summary>
        bool Load(string filename, MeshRefinementData meshRefinementData, Action<float, string> progress);

        void Unload();

        SceneNode FetchTree();

        /// <summary>
        /// The tree of the named configuration of the file.
        /// </summary>
        SceneNode FetchTree(string configName);

        /// <summary>
        /// The top-level parts of the loaded file by name.
        /// </summary>
        IDictionary<string, SceneNode> FetchRootNodeList();

        /// <summary>
        /// The data of a node of the loaded tree, found from the node's <see cref="SceneNode.InternalData"/>.
        /// </summary>
        SceneNodeData FetchData(SceneNode node);

        IDictionary<SceneNodeId, SceneNodeData> FetchData(IList<SceneNode> nodes);

        /// <summary>
        /// Releases everything before the host ends.
        /// </summary>
        void Shutdown();
    }
}
