/*
 * Builds a Stellar API with a single render context and declares small, prefixed scenes into it
 * for the adapter tests. The constructor initializes and then configures the API, choosing either
 * CPU rendering or GPU detection and pointing it at the shader folder beside the adapter assembly.
 * Declare runs a callback inside one transaction and commits it. The Declare* helpers take that
 * transaction and add a camera, environment, material or mesh, each placed into a root group
 * through Place. Target creates a 64 x 36 render target that matches the camera, and Pixel and
 * AssertColor read one float RGBA pixel back from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.Raytrace.Stellar.Adapter.Data;
using Daldarix.Rendering.ApplicationLayer;
using Daldarix.UDrive.Drawing.Manage;

namespace Daldarix.Raytrace.Stellar.Adapter.Tests
{
    /// <summary>
    /// A Stellar API over the program's system information, user settings and device manager, with
    /// one render context. Names are prefixed with the context id, since meshes, images and textures
    /// are shared by all contexts.
    /// </summary>
    internal sealed class StellarTestScene : IDisposable
    {
        /// <summary>
        /// With gpuDetection false the scene renders on the CPU only; with it true, GPU detection
        /// is on and the CPU is off.
        /// </summary>
        public StellarTestScene(string contextId, bool gpuDetection = false)
        {
            ContextId = contextId;
            // The Settings auto-property initializer runs before this constructor body, so
            // Settings is already non-null when it is passed here.
            Api = new StellarVizApi(new SystemInfo(), Settings, new DeviceManager());
            Api.Initialize();
            Api.Configure(new Configuration
            {
                CpuEnabled = !gpuDetection,
                CpuLoad = 1,
                GpuDetectionEnabled = gpuDetection,
                ShadersPath = Path.Combine(Path.GetDirectoryName(typeof(StellarVizApi).Assembly.Location), "msl_shaders")
            });
        }

        public UserSettings Settings { get; } = new UserSettings();
        public StellarVizApi Api { get; }
        public string ContextId { get; }
        /// <summary>
        /// Looked up by ContextId on every access, so the properties always reflect the API's
        /// current context object.
        /// </summary>
        public StellarVizContext Context => Api.GetContext(ContextId);
        public StellarVizScene Scene => Context.Scene;

        /// <summary>
        /// With context id "a", N("cam") gives "a_cam".
        /// </summary>
        public string N(string name) => ContextId + "_" + name;

        public void Declare(Action<ITransactionApi> declare)
        {
            using (var transaction = Api.CreateTransaction(ContextId))
            {
                // Commit is only reached if the callback returns; if it throws, the transaction is
                // disposed without committing.
                declare(transaction);
                transaction.Commit();
            }
        }

        /// <summary>
        /// A 64 x 36 perspective camera with post-processing on, in the root group.
        /// </summary>
        public void DeclareCamera(ITransactionApi tx, Action<Camera> change = null)
        {
            var camera = Camera();
            // The change runs before the declaration, so the declared camera carries it.
            change?.Invoke(camera);
            tx.DeclareCamera(N("cam"), camera);
            // The instance name is passed unprefixed because Place prefixes it, while the camera
            // name is already prefixed.
            Place(tx, "cam_inst", N("cam"));
        }

        /// <summary>
        /// Its 64 x 36 size matches Target; Aspect uses floating division, 64 / 36.0 ≈ 1.778.
        /// </summary>
        public static Camera Camera() => new Camera
        {
            ResolutionX = 64, ResolutionY = 36, WindowXH = 64, WindowYH = 36, Aspect = 64 / 36.0, FocalLength = 0.05,
            PostProcessing = new CameraPostprocessingData { Enabled = true, EnableBloomFilter = true, Vignette = 0.4f, Saturation = 0.5f, Brightness = 2f }
        };

        /// <summary>
        /// The spherical environment with a 2 x 1 image whose mean colour is (0.3, 0.5, 0.9).
        /// </summary>
        public void DeclareEnvironment(ITransactionApi tx, Action<Options> change = null)
        {
            // Two RGBA pixels, (0.2, 0.4, 0.8, 1) and (0.4, 0.6, 1.0, 1), average to (0.3, 0.5,
            // 0.9).
            tx.DeclareImage(N("sky"), new Image { Resolution = new Int2(2, 1), HDRColorData = new[] { 0.2f, 0.4f, 0.8f, 1f, 0.4f, 0.6f, 1.0f, 1f } });
            tx.DeclareTexture(N("sky"), new Texture { Image = N("sky") });
            tx.DeclareShader(N("env"), new Function { FunctionDecl = "mdl::base::environment_spherical" });
            var options = new Options();
            // The options refer to the environment shader and the sky texture by their prefixed
            // names.
            options.AssignAttribute("environment_function", N("env"));
            options.AssignAttribute("env_hdri", N("sky"));
            options.AssignAttribute("env_brightness", 2f);
            options.AssignAttribute("progressive_rendering_max_samples", 3);
            // Runs after every default is assigned, so the caller can override any of them, such
            // as the sample count.
            change?.Invoke(options);
            tx.DeclareOptions(N("options"), options);
        }

        /// <summary>
        /// A PBR material named after its shader graph, which holds the given entries.
        /// </summary>
        public void DeclareMaterial(ITransactionApi tx, string name, UserMaterial userMaterial, params (string Key, object Value)[] entries)
        {
            // The shader graph and the material are declared under the same prefixed name.
            tx.DeclareShaderGraph(N(name), Graph(entries));
            tx.DeclareMaterial(N(name), new Material { UserMaterial = userMaterial });
        }

        /// <summary>
        /// Attributes are assigned in the order given.
        /// </summary>
        public static ShaderGraph Graph(params (string Key, object Value)[] entries)
        {
            var graph = new ShaderGraph();
            foreach (var (key, value) in entries)
            {
                graph.AssignAttribute(key, value);
            }

            return graph;
        }

        public void DeclareMesh(ITransactionApi tx, string name, string material, params (string Key, object Value)[] attributes)
        {
            // One triangle in the y = 0 plane, with upward normals and UVs covering half the unit
            // square.
            tx.DeclareTriangleMesh(N(name), new TriangleMesh
            {
                Vertices = new List<Float3> { new Float3(-1, 0, -1), new Float3(1, 0, -1), new Float3(1, 0, 1) },
                Normals = new ValueList<Float3> { Float3.YAxis, Float3.YAxis, Float3.YAxis },
                UVs = new List<Float2> { new Float2(0, 0), new Float2(1, 0), new Float2(1, 1) },
                Faces = new List<Int3> { new Int3(0, 1, 2) }
            });
            // The material attribute goes first and the caller's attributes follow; the mesh name
            // is already prefixed, while the instance name is prefixed by Place.
            Place(tx, name + "_inst", N(name), new[] { ("material", (object)N(material)) }.Concat(attributes).ToArray());
        }

        /// <summary>
        /// An instance of the object in the root group (declared on first use).
        /// </summary>
        public void Place(ITransactionApi tx, string instanceName, string attached, params (string Key, object Value)[] attributes)
        {
            // Runs on every call before the insert, so the group exists whichever object is placed
            // first.
            tx.DeclareGroup(N("root"), new Group());
            tx.DeclareInstance(N(instanceName), Instance(attached, attributes));
            tx.GroupInstanceInsert(N("root"), N(instanceName));
        }

        private static Instance Instance(string attached, (string Key, object Value)[] attributes)
        {
            var instance = new Instance { Attached = attached };
            foreach (var (key, value) in attributes)
            {
                instance.AssignAttribute(key, value);
            }

            return instance;
        }

        public IRenderTarget Target(RenderTargetType type = RenderTargetType.Hdr)
        {
            // The target belongs to this scene's context, draws the color canvas and is sized 64 x
            // 36 to match the camera.
            var target = Api.CreateRenderTarget(new RenderTargetOptions { Type = type }, ContextId);
            target.ActiveCanvas = Daldarix.Common.Interfaces.Framework.RenderLayers.Color;
            target.SetSize(64, 36);
            return target;
        }

        public static float[] Pixel(IRenderTarget target, int index = 0)
        {
            var pixel = new float[4];
            // The data is read as four 4-byte floats per pixel, 16 bytes each, so index 2 starts
            // at byte offset 32.
            Marshal.Copy(target.GetData(0, 0) + index * 16, pixel, 0, 4);
            return pixel;
        }

        public static void AssertColor(float r, float g, float b, float a, float[] pixel)
        {
            var expected = new[] { r, g, b, a };
            for (var i = 0; i < 4; i++)
            {
                // Each channel is compared to three decimal places.
                Xunit.Assert.Equal(expected[i], pixel[i], 3);
            }
        }

        public void Dispose()
        {
            Api.Dispose();
        }
    }
}
