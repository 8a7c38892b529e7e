/*
 * Integration tests that run the built plug-in host as a separate process through HostProcess and
 * load ObjImporter.bplugin via the admin service. They then drive the importer service over named
 * pipes with small OBJ files written to a per-test temp folder. Every remote call goes through
 * Call, which retries connections the pipe listener drops. Dispose kills the host, kills any fake
 * parent process, and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Daldarix.Common.PlugIns.Remote;
using Daldarix.Exchange.Exceptions;
using Daldarix.Exchange.Tessellation.Types;
using Xunit;
using static Daldarix.Exchange.PluginHost.Tests.HostProcess;

namespace Daldarix.Exchange.PluginHost.Tests
{
    public class PluginHostTests : IDisposable
    {
        /// <summary>
        /// Two objects: a quad whose four corners share one normal, and a triangle whose face uses
        /// the relative indices -3 -2 -1. A usemtl line sits between them, and mtllib names
        /// two.mtl, which is never written.
        /// </summary>
        private const string TwoObjects =
            "mtllib two.mtl\n" +
            "o Quad\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nvn 0 0 1\nf 1//1 2//1 3//1 4//1\n" +
            "usemtl red\n" +
            "o Triangle\nv 0 0 1\nv 1 0 1\nv 0 1 1\nf -3 -2 -1\n";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "PluginHostTests-" + Guid.NewGuid().ToString("N"));
        private readonly string _plugin = Path.Combine(TestFolder, "ObjImporter.bplugin");
        private HostProcess _host;
        private Process _parent;

        public PluginHostTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            if (_host != null)
                _host.Dispose();
            if (_parent != null && !_parent.HasExited)
                _parent.Kill();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void AdminServiceLoadsTheImporterListsItsServiceAndShutsTheHostDown()
        {
            // The test process is the parent, so the host stays alive while the test runs.
            _host = new HostProcess(Process.GetCurrentProcess().Id);

            Assert.True(Call(() => _host.Admin.LoadPlugin(_plugin)));
            var plugin = Assert.Single(Call(() => _host.Admin.GetAvailablePlugins()));
            Assert.Equal("Wavefront OBJ Importer", plugin.Value);
            // The service key is a full address that ends in the same relative path StartImporter
            // connects to.
            Assert.EndsWith("/ImporterServices/ObjSceneImporter", plugin.Key.ToString());
            Assert.Equal("ObjSceneImporter", Call(() => _host.Connect<IImporterService>(RemotePluginConsts.BINDING_IMPORTER, plugin.Key.ToString()).GetImporterTypeName()));

            Call(() => _host.Admin.ShutdownHost());
            // The host must exit within 30 seconds. Its collected output becomes the failure
            // message.
            Assert.True(_host.WaitForExit(), _host.Output);
        }

        [Fact]
        public void HostEndsWhenItsParentEnds()
        {
            // A sleep process serves as a parent that the test can kill, to show that the host
            // follows its parent out.
            _parent = Process.Start(new ProcessStartInfo("sleep", "120") { UseShellExecute = false });
            _host = new HostProcess(_parent.Id);

            _parent.Kill();
            Assert.True(_host.WaitForExit(), _host.Output);
        }

        [Fact]
        public void ImporterServiceImportsAFileAndHandsOutTreeAndNodeData()
        {
            var importer = StartImporter();
            var file = Write("two.obj", TwoObjects);

            Assert.True(Call(() => importer.preLoad(file)));
            // preLoad lists the mtllib file as a subfile inside the test folder, even though that
            // file does not exist.
            Assert.Equal(new[] { Path.Combine(_folder, "two.mtl") }, Call(() => importer.GetAssemblySubfiles()));
            Assert.True(Call(() => importer.Load(file, new MeshRefinementData())));

            // The tree arrives with its parent links, the importer's own data replaced by ids.
            var tree = Call(() => importer.FetchTree());
            Assert.Equal(new[] { "Quad", "Triangle" }, tree.Children.Select(c => c.Name));
            Assert.All(tree.Children, c => Assert.Same(tree, c.Parent));
            // The importer's own per-node data arrives as Guid ids, and FetchData later resolves
            // those ids back to geometry.
            Assert.All(tree.Children, c => Assert.IsType<Guid>(c.InternalData));
            var roots = Call(() => importer.FetchRootNodeList());
            Assert.Equal(new[] { "Quad", "Triangle" }, roots.Keys.OrderBy(k => k));

            // Sent back, the nodes find their data again: the quad as two triangles with normals.
            var quad = Call(() => importer.FetchData(tree.Children.First()));
            // The quad face 1 2 3 4 (0-based 0 to 3) is fanned into (0, 1, 2) and (0, 2, 3). The
            // single vn is repeated for each of the four vertices.
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, quad.TriangleIndices);
            Assert.Equal(new float[] { 0, 0, 1, 0, 0, 1, 0, 0, 1, 0, 0, 1 }, quad.Normals);
            // The list overload answers with a dictionary keyed by each node's Id.
            var both = Call(() => importer.FetchData(roots.Values.ToList()));
            Assert.Equal(4, both[roots["Quad"].Id].Positions.Length / 3);
            // The indices -3 -2 -1 resolve to the last three vertices read, which are the
            // triangle's own.
            Assert.Equal(new float[] { 0, 0, 1, 1, 0, 1, 0, 1, 1 }, both[roots["Triangle"].Id].Positions);

            // Exactly one warning is raised, and it comes from the usemtl line. Unload clears the
            // warnings.
            Assert.Contains("'usemtl'", Assert.Single(Call(() => importer.GetWarningMessages())).Message);
            Call(() => importer.Unload());
            Assert.Empty(Call(() => importer.GetWarningMessages()));
        }

        [Fact]
        public void FailuresAnswerFalseOrAnImportFault()
        {
            var importer = StartImporter();

            // A missing plug-in file makes LoadPlugin return false rather than fault.
            Assert.False(Call(() => _host.Admin.LoadPlugin(Path.Combine(_folder, "missing.bplugin"))));

            var broken = Write("broken.obj", "o Bad\nv 0 0 0\nv 1 0 0\nf 1 2 7\n");
            var fault = Assert.Throws<FaultException<LocalizedImportException>>(() => Call(() => importer.Load(broken, new MeshRefinementData())));
            Assert.Contains("Line 4", fault.Detail.Message);
            Assert.Throws<FaultException<LocalizedImportException>>(() => Call(() => importer.preLoad(Path.Combine(_folder, "missing.obj"))));

            // The importer still answers after the faults.
            Assert.True(Call(() => importer.Load(Write("one.obj", "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n"), new MeshRefinementData())));
            // A file without an o line yields a single child named default.
            Assert.Equal("default", Assert.Single(Call(() => importer.FetchTree()).Children).Name);
        }

        [Fact]
        public void LoadingThePluginAgainKeepsTheRunningImporter()
        {
            var importer = StartImporter();
            Assert.True(Call(() => importer.Load(Write("one.obj", "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n"), new MeshRefinementData())));

            // Loading the plug-in again still returns true. Both a new connection and the existing
            // one then see the file loaded earlier.
            Assert.True(Call(() => _host.Admin.LoadPlugin(_plugin)), _host.Output);
            var again = _host.Connect<IImporterService>(RemotePluginConsts.BINDING_IMPORTER, "ImporterServices/ObjSceneImporter");
            Assert.Equal("default", Assert.Single(Call(() => again.FetchTree()).Children).Name);
            Assert.Equal("default", Assert.Single(Call(() => importer.FetchTree()).Children).Name);
        }

        /// <summary>
        /// Starts a host with this process as its parent and loads the importer. It returns a
        /// channel at the relative address, which Connect expands using the host's process id.
        /// </summary>
        private IImporterService StartImporter()
        {
            _host = new HostProcess(Process.GetCurrentProcess().Id);
            Assert.True(Call(() => _host.Admin.LoadPlugin(_plugin)));
            return _host.Connect<IImporterService>(RemotePluginConsts.BINDING_IMPORTER, "ImporterServices/ObjSceneImporter");
        }

        private string Write(string name, string content)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, content);
            return path;
        }
    }
}
