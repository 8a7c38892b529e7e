/*
 * Sets up an RprApi on a device manager and system information (NoGpu gives a machine without
 * GPUs) and declares a whole test scene in one transaction. Declare then calls Flush, which waits
 * on the main render loop. Renderer renders the scene named "scene", so Declare must come first.
 * Target creates a render target for the beauty canvas, and Pixels copies its raw bytes into a
 * managed array. Image and With are shared helpers for unique image names and for setting
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.Rendering.ApplicationLayer;
using Daldarix.UDrive.Drawing.Manage;
using LANLETRA.ProRender.Adapter;

namespace LANLETRA.ProRender.Tests
{
    /// <summary>
    /// A ProRender API on the system's GPUs (the stand-in GPU) and a scene: a camera, two meshes with
    /// their own materials, a sphere light, and an environment image.
    /// </summary>
    internal sealed class ProRenderScene : IDisposable
    {
        /// <summary>
        /// Static, so it is shared by every scene in the process and keeps image names unique
        /// across instances and threads.
        /// </summary>
        private static int _images;

        public ProRenderScene(ISystemInfo systemInfo = null)
        {
            // A null systemInfo means the machine's real system information is used.
            Api = RprApi.HybridPro(new DeviceManager(), systemInfo ?? new SystemInfo());
            Api.Initialize();
            Api.Configure(new Configuration());
        }

        public RprApi Api { get; }

        /// <summary>
        /// The transaction state of the main context's render loop.
        /// </summary>
        public RprTransactionState State => Api.RenderLoops[RprApi.MainContextId].State;

        /// <summary>
        /// The window is one less than the resolution, 63 x 47 by default; Aspect divides as
        /// double, 64 / 48 ≈ 1.333.
        /// </summary>
        public static Camera Camera(int width = 64, int height = 48) => new Camera
        {
            ResolutionX = width,
            ResolutionY = height,
            WindowXH = width - 1,
            WindowYH = height - 1,
            Aspect = (double)width / height,
            FocalLength = 0.05,
        };

        /// <summary>
        /// Declares the scene, with the given options attributes, and waits until the render loop
        /// has applied it.
        /// </summary>
        public void Declare(Camera camera, Float3 cameraPosition, params (string Key, object Value)[] options)
        {
            // Everything is declared in one transaction, which ends with the using block; Flush
            // then waits on the render loop.
            using (var tx = Api.CreateTransaction())
            {
                tx.DeclareCamera("camera", camera);
                tx.DeclareInstance("cameraInstance", new Instance { Attached = "camera" });
                // Identity rotation axes, with D moving the camera to cameraPosition.
                tx.SetInstanceTransform("cameraInstance", new InstanceTransform { Transform = new Matrix34 { A = new Float3(1, 0, 0), B = new Float3(0, 1, 0), C = new Float3(0, 0, 1), D = cameraPosition } });

                tx.DeclareMaterial("red", new Material { UserMaterial = new MatteMaterial { DiffuseColor = new Color3F(0.8f, 0.1f, 0.1f) } });
                tx.DeclareMaterial("glass", new Material { UserMaterial = new GlassMaterial { GlassColor = new Color3F(0.9f, 0.9f, 1f), IndexOfRefraction = 1.5f } });
                // The red floor lies at y = 0 and the glass pane at y = 1; each gets an instance
                // named after the mesh plus "Instance".
                Mesh(tx, "floor", "red", 0f);
                Mesh(tx, "pane", "glass", 1f);

                tx.DeclareShaderGraph("lamp", With(new ShaderGraph(), ("light_color", new Color3F(1, 1, 1)), ("intensity", 100f)));
                // The light takes its color and intensity of 100 from the "lamp" shader graph
                // through a reference.
                tx.DeclareLight("light", With(new Light { LightShape = Light.LightShapes.Sphere, AreaSize = 0.1 }, ("material", new Ref { Reference = "lamp" })));
                tx.DeclareInstance("lightInstance", new Instance { Attached = "light" });
                // The camera instance is not in the group; the scene names it separately.
                tx.DeclareGroup("root", new Group { Attached = { "floorInstance", "paneInstance", "lightInstance" } });

                var sky = Image(tx, 0.2f, 0.4f, 0.8f);
                // The caller's options come first and env_hdri is appended last, pointing at the
                // sky image.
                tx.DeclareOptions("options", With(new Options(), options.Concat(new (string, object)[] { ("env_hdri", new Ref { Reference = sky }) }).ToArray()));
                // The scene ties camera instance, root group and options together by name, and
                // Renderer renders it as "scene".
                tx.DeclareScene("scene", new Scene { CameraInstance = "cameraInstance", RootGroup = "root", Options = "options" });
            }
            Flush();
        }

        /// <summary>
        /// Declares an image of one colour under a new name.
        /// </summary>
        public static string Image(ITransactionApi tx, float r, float g, float b)
        {
            // Interlocked.Increment returns the new value, so the first name is "image1".
            var name = "image" + Interlocked.Increment(ref _images);
            // Two identical RGBA pixels of the given colour.
            tx.DeclareImage(name, new Image { Resolution = new Int2(2, 1), HDRColorData = new[] { r, g, b, 1f, r, g, b, 1f } });
            return name;
        }

        /// <summary>
        /// Waits until the render loop has run everything committed so far.
        /// </summary>
        public void Flush()
        {
            using (var done = new ManualResetEventSlim())
            {
                // done.Set is queued on the main render loop, and Wait blocks without a timeout
                // until the loop runs it.
                Api.RenderLoops[RprApi.MainContextId].EnqueueAction(done.Set);
                done.Wait();
            }
        }

        public IRenderTarget Target(int width = 64, int height = 48)
        {
            var target = Api.CreateRenderTarget(RenderTargetOptions.Default);
            target.SetSize(width, height);
            // Only the beauty canvas is written, so Pixels reads canvas 0.
            target.SetSingleCanvas(RenderLayers.Beauty);
            return target;
        }

        /// <summary>
        /// Needs a scene named "scene", so Declare must run first.
        /// </summary>
        public IRenderer Renderer() => Api.CreateRenderer("scene", RenderingMethodEnum.RM_PROGRESSIVE, false);

        public static byte[] Pixels(IRenderTarget target)
        {
            // Size = width × height × components × bytes per component; with four 1-byte
            // components, a 64 x 48 target gives 12288 bytes.
            var pixels = new byte[target.Width * target.Height * target.GetComponentsPerPixel(0) * target.GetBytesPerComponent(0)];
            Marshal.Copy(target.GetData(0, 0), pixels, 0, pixels.Length);
            return pixels;
        }

        /// <summary>
        /// Assigns the attributes in order and returns the same set, so it can be built inline.
        /// </summary>
        public static T With<T>(T set, params (string Key, object Value)[] values) where T : AttributeSet
        {
            foreach (var (key, value) in values)
            {
                set.AssignAttribute(key, value);
            }
            return set;
        }

        private static void Mesh(ITransactionApi tx, string name, string material, float y)
        {
            // A unit quad at height y, split into triangles (0, 1, 2) and (0, 2, 3), with upward
            // normals.
            var mesh = new TriangleMesh
            {
                Vertices = { new Float3(-1, y, -1), new Float3(1, y, -1), new Float3(1, y, 1), new Float3(-1, y, 1) },
                Normals = { new Float3(0, 1, 0), new Float3(0, 1, 0), new Float3(0, 1, 0), new Float3(0, 1, 0) },
                UVs = { new Float2(0, 0), new Float2(1, 0), new Float2(1, 1), new Float2(0, 1) },
                Faces = { new Int3(0, 1, 2), new Int3(0, 2, 3) },
            };
            // The material is attached by reference, so it must be declared by name in the same
            // scene.
            tx.DeclareTriangleMesh(name, With(mesh, ("material", new Ref { Reference = material })));
            tx.DeclareInstance(name + "Instance", new Instance { Attached = name });
        }

        public void Dispose()
        {
            Api.Dispose();
        }

        /// <summary>
        /// A machine without GPUs.
        /// </summary>
        public sealed class NoGpu : ISystemInfo
        {
            /// <summary>
            /// Reports no GPUs, zero GPU memory, no CUDA and no AVX2.
            /// </summary>
            public IEnumerable<IGpuInfo> GpuInfoList => Enumerable.Empty<IGpuInfo>();
            public long MaxGpuMemory => 0;
            public bool HasCudaGpus => false;
            public bool SupportsAvx2 => false;
        }
    }
}
