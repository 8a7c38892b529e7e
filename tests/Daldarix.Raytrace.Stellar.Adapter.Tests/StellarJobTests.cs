/*
 * Runs the Stellar adapter end to end through StellarTestScene. The tests cover device detection
 * and selection, declaring a scene in transactions and reading back the engine objects it
 * produced, synchronous, threaded, fast and cluster rendering, MDL import and distilling, and tile
 * rendering through a camera window. Each test opens a named scene and declares content with
 * s.Declare; it then either inspects s.Scene.StellarScene or renders into s.Target() and checks
 * pixels with AssertColor. The tests share the xunit collection "Stellar", so xunit runs them one
 * after another rather than in parallel. NextRun and Take read the frames the threaded renderer
 * reports, waiting up to ten seconds for each frame.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.Raytrace.Stellar.Adapter.Buffer;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
using Daldarix.Raytrace.Stellar.Adapter.Data;
using Daldarix.Rendering.ApplicationLayer;
using StellarInterop;
using Xunit;
using static Daldarix.Raytrace.Stellar.Adapter.Tests.StellarTestScene;

namespace Daldarix.Raytrace.Stellar.Adapter.Tests
{
    [Collection("Stellar")]
    public class StellarJobTests
    {
        [Fact]
        public void S1_GpuDetectionEnablesTheStandInGpuAndTheDeviceTypeChoosesTheBuffer()
        {
            // With GPU detection on, the API reports one GPU, enabled while the CPU is not, and
            // the buffer created for the context is the GPU one.
            using (var s = new StellarTestScene("s1", gpuDetection: true))
            {
                var api = s.Api;
                var id = api.GetGpuIdByIndex(0);
                Assert.Equal(1, api.GetNumberOfGpus());
                Assert.True(api.IsGpuEnabled(id));
                Assert.False(api.IsCpuEnabled());
                Assert.True(api.SupportsGpuAccurate() && api.SupportsGpuFast());
                Assert.IsType<StellarVizGpuRenderTargetBuffer>(api.CreateRenderTargetBuffer(s.ContextId));

                // The user settings enable the CPU: Fast needs a GPU, Accurate runs on the CPU.
                Assert.False(api.SupportsFastRenderModeWithActiveUserSettings());
                Assert.True(api.SupportsAccurateRenderModeWithActiveUserSettings());

                // The requirements list has exactly one GPU key; its Cuda entry is shown and
                // supported for Accurate.
                var gpu = api.Details.Requirements.GpuRequirements.Keys.Single();
                var cuda = api.Details.Requirements.GpuRequirements[gpu].Single(e => e.Type == RequirementType.Cuda);
                Assert.True(api.ShowRequirementEntry(gpu, cuda, RenderingMethodEnum.Accurate));
                Assert.Equal(CapabilityLevel.Supported, api.SupportsRequirementEntry(gpu, cuda, RenderingMethodEnum.Accurate));

                // Enabling the CPU turns the GPU off, and the buffer type follows: a new call for
                // the same context now returns the CPU buffer.
                api.EnableCpu(true);
                Assert.True(api.IsCpuEnabled());
                Assert.False(api.IsGpuEnabled(id));
                Assert.IsType<StellarVizRenderTargetBuffer>(api.CreateRenderTargetBuffer(s.ContextId));

                // The machine's memory in bytes, past what an int holds.
                var memTotalKb = long.Parse(File.ReadLines("/proc/meminfo").First().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
                // The first line of /proc/meminfo gives MemTotal in kB as its second field;
                // multiplying by 1024 gives bytes, compared as a long.
                Assert.Equal(memTotalKb * 1024, api.GetPhysicalMemory());
            }
        }

        [Fact]
        public void S2_TheDeclaredSceneReachesTheEngineWithMaterialsDecalLightAndSectionPlane()
        {
            using (var s = new StellarTestScene("s2"))
            {
                // Everything below is declared through the tx that Declare passes in.
                s.Declare(tx =>
                {
                    s.DeclareMaterial(tx, "red", new PbrMaterial(), ("albedo", new Color3F(0.8f, 0.1f, 0.1f)));
                    s.DeclareMaterial(tx, "blue", new PbrMaterial(), ("albedo", new Color3F(0.1f, 0.1f, 0.8f)));
                    s.DeclareMaterial(tx, "sticker", new MatteMaterial { DiffuseColor = new Color3F(1f, 1f, 0f) });
                    DeclareStickerDecal(s, tx);
                    // mesh1 takes the decal through its decals attribute, which names the decal's
                    // instance rather than the decal itself.
                    s.DeclareMesh(tx, "mesh1", "red", ("decals", new[] { s.N("decal_inst") }));
                    s.DeclareMesh(tx, "mesh2", "blue");

                    // The lamp's shader graph carries the light colour and the intensity that the
                    // area light shows below.
                    tx.DeclareShaderGraph(s.N("lamp"), Graph(("light_color", new Color3F(1f, 0.5f, 0.25f)), ("intensity", 10f)));
                    // A 2 x 0.5 rectangle has area 1, so the expected emission of 10 is the
                    // intensity times the area.
                    var light = new Light { LightShape = Light.LightShapes.Rectangle, LightType = Light.LightTypes.Area, x = 2, y = 0.5 };
                    light.AssignAttribute("material", s.N("lamp"));
                    tx.DeclareLight(s.N("lamp"), light);
                    s.Place(tx, "lamp_inst", s.N("lamp"));

                    // One section plane through (0, 1, 0) facing +Y; the caps flag and the caps
                    // colour are set as attributes.
                    var options = new Options
                    {
                        EstablishSectionPlanes = true,
                        SectionPlanes = new[] { new Options.SectionPlane { Origin = new Float3(0f, 1f, 0f), Normal = Float3.YAxis } }
                    };
                    options.AssignAttribute("section_caps_enabled", true);
                    options.AssignAttribute("section_caps_color", new Color4F(1f, 0f, 0f, 1f));
                    tx.DeclareOptions(s.N("options"), options);
                });

                var engine = s.Scene.StellarScene;
                var shapes = engine.Objects.OfType<StellarShape>().ToList();
                // The two meshes appear as shapes in declaration order, which the index checks
                // below rely on.
                Assert.Equal(2, shapes.Count);
                Assert.Equal(new Float3(0.8f, 0.1f, 0.1f), ((StellarSpectrumParam)shapes[0].Material.Params["albedo"]).Value);
                Assert.Equal(new Float3(0.1f, 0.1f, 0.8f), ((StellarSpectrumParam)shapes[1].Material.Params["albedo"]).Value);

                // The decal sits on the first shape; its bounds are quartered in x and z, then y and z swap.
                var decalHandle = engine.Objects.OfType<StellarDecal>().Single();
                Assert.Same(decalHandle, shapes[0].Decals.Single());
                Assert.Empty(shapes[1].Decals);
                // From bounds min (-4, -3, -8): quartering x and z gives (-1, -3, -2), and
                // swapping y and z gives (-1, -2, -3).
                Assert.Equal(new Float3(-1f, -2f, -3f), decalHandle.ClipMin);

                // Rooted in the root group, so shown; the emission is the intensity times the area.
                var area = engine.Objects.OfType<StellarAreaLight>().Single();
                Assert.False(area.Hidden);
                // Compared to 4 decimal places.
                Assert.Equal(10f, area.Emission.Intensity, 4);
                Assert.Equal(new Color3F(1f, 0.5f, 0.25f), area.Spectrum.ToColor3F());

                // The plane's normal is negated for the engine; every shape gets caps in the caps colour.
                var plane = engine.CutPlanes.Single();
                Assert.Equal(new Float3(0f, -1f, 0f), plane.Normal);
                Assert.Equal(0.000001f, engine.RayEpsilon);
                Assert.All(shapes, shape =>
                {
                    Assert.True(shape.HasCutPlaneCaps);
                    // The caps colour (1, 0, 0, 1) reaches each shape's filling material as its
                    // albedo, without the alpha.
                    Assert.Equal(new Float3(1f, 0f, 0f), ((StellarSpectrumParam)shape.FillingMaterial.Params["albedo"]).Value);
                });

                // A plane added before the kept one, then the kept one removed: only the new plane cuts.
                var added = new Options.SectionPlane { Origin = new Float3(0f, 0f, 0f), Normal = Float3.XAxis };
                // Two modifications in turn: first the new X plane ahead of the kept Y plane, then
                // the X plane alone, which drops the Y plane.
                foreach (var planes in new[] { new[] { added, new Options.SectionPlane { Origin = new Float3(0f, 1f, 0f), Normal = Float3.YAxis } }, new[] { added } })
                {
                    s.Declare(tx => tx.ModifyOptions(s.N("options"), new Options { EstablishSectionPlanes = true, SectionPlanes = planes }));
                }
                // The remaining plane is the X plane, negated like the first one.
                Assert.Equal(new Float3(-1f, 0f, 0f), engine.CutPlanes.Single().Normal);
            }
        }

        [Fact]
        public void S2_ADecalWhoseMaterialIsDeclaredLaterGetsItWhenItArrives()
        {
            using (var s = new StellarTestScene("s2late"))
            {
                s.Declare(tx =>
                {
                    // sticker is declared last in this Declare, after the decal and the mesh that
                    // refer to it.
                    s.DeclareMaterial(tx, "red", new PbrMaterial());
                    DeclareStickerDecal(s, tx);
                    s.DeclareMesh(tx, "mesh", "red", ("decals", new[] { s.N("decal_inst") }));
                    s.DeclareMaterial(tx, "sticker", new MatteMaterial { DiffuseColor = new Color3F(1f, 1f, 0f) });
                });

                var decalHandle = s.Scene.StellarScene.Objects.OfType<StellarDecal>().Single();
                // The decal gets its bounds at once, and it gets the matte diffuse colour (1, 1,
                // 0) as its albedo once sticker arrives.
                Assert.Equal(new Float3(-1f, -2f, -3f), decalHandle.ClipMin);
                Assert.Equal(new Float3(1f, 1f, 0f), ((StellarSpectrumParam)decalHandle.Material.Params["albedo"]).Value);
            }
        }

        [Fact]
        public void S2_TheMaterialUpdaterDeclaresTheDocumentOrDefaultMaterialThatAnInstanceNamesAndDeletesIt()
        {
            using (var s = new StellarTestScene("updater"))
            {
                // As the thumbnails do: the updater names the material, the instance refers to it.
                var updater = new MaterialMapUpdater(new UniqueNamer());
                // The metal's reflection colour is what shows up as the shape's albedo.
                var metal = new InventoryMaterialDataModel { Material = new MetalMaterial { ReflectionColor = new Color3F(0.9f, 0.8f, 0.7f) } };
                // Show points ball_inst at the mesh and at whatever name the updater currently
                // holds; it runs after each Initialize so that the instance uses that material.
                void Show(ITransactionApi tx)
                {
                    var instance = new Instance { Attached = s.N("ball") };
                    instance.AssignAttribute("material", new Ref { Reference = updater.MaterialName });
                    tx.ModifyInstance(s.N("ball_inst"), instance);
                }
                s.Declare(tx =>
                {
                    // Initialize with the metal model declares the material under
                    // updater.MaterialName in this transaction.
                    updater.Initialize(metal, null, false, tx, false, false, null);
                    // The mesh starts with the material name none; the instance attribute set by
                    // Show gives the shape its material.
                    s.DeclareMesh(tx, "ball", "none");
                    Show(tx);
                });

                var shape = s.Scene.StellarScene.Objects.OfType<StellarShape>().Single();
                // The shape's material is the same engine handle as the one registered under the
                // updater's name.
                Assert.Same(s.Scene.Materials.Get(updater.MaterialName).Handle, shape.Material);
                Assert.Equal(new Float3(0.9f, 0.8f, 0.7f), ((StellarSpectrumParam)shape.Material.Params["albedo"]).Value);
                s.Declare(tx => updater.Destroy(tx));
                // After Destroy, the scene's registry no longer has a material under that name.
                Assert.Null(s.Scene.Materials.Get(updater.MaterialName));

                // The default material (a material with no user material) is the engine's default PBR material.
                s.Declare(tx =>
                {
                    // This time there is no material model and the fifth argument is true; Update
                    // runs before the instance is pointed at the name.
                    updater.Initialize(null, null, false, tx, true, false, null);
                    updater.Update();
                    Show(tx);
                });
                // shape is the object found earlier, so the same engine shape now carries the
                // default material's handle.
                Assert.Same(s.Scene.Materials.Get(updater.MaterialName).Handle, shape.Material);
                Assert.NotNull(shape.Material);
                s.Declare(tx => updater.Destroy(tx));
            }
        }

        [Fact]
        public void S3_SynchronousRenderCompletesAtTheSampleCountAndShowsTheEnvironmentOrBackground()
        {
            using (var s = new StellarTestScene("s3"))
            {
                s.Declare(tx =>
                {
                    s.DeclareCamera(tx);
                    s.DeclareEnvironment(tx);
                });
                var target = s.Target();
                // An Accurate renderer on the scene's context, disposed at the end of the using
                // scope.
                using var renderer = s.Api.CreateRenderer(null, RenderingMethodEnum.Accurate, false, s.ContextId);

                // The first call passes true and starts a render; each later call with false
                // continues it, one pass per call.
                Assert.Equal(RenderResult.Rendering, renderer.Render(target, true));
                Assert.Equal(RenderResult.Rendering, renderer.Render(target, false));
                // The third pass reaches the sample count, so it reports Completed and the
                // renderer stops.
                Assert.Equal(RenderResult.Completed, renderer.Render(target, false));
                Assert.Equal(3, renderer.Iterations);
                Assert.Equal(RendererStatus.Stopped, renderer.Status);
                // The mean colour of the environment image times env_brightness 2.
                AssertColor(0.6f, 1f, 1.8f, 1f, Pixel(target));

                // A background colour replaces the environment, pre-corrected by the camera gamma (2.2).
                s.Declare(tx =>
                {
                    // The options are changed through attributes only: the dome position is set to
                    // 0 and the background-colour flag is turned on.
                    var change = new Options();
                    change.AssignAttribute("environment_dome_position", 0f);
                    change.AssignAttribute("iray_background_color", true);
                    change.AssignAttribute("env_backgroundColor", new Color4F(0.5f, 0.25f, 1f, 1f));
                    tx.ModifyOptions(s.N("options"), change);
                });
                // With 3 given as the sample count, one call restarts the render and runs it to
                // completion.
                Assert.Equal(RenderResult.Completed, renderer.Render(target, true, 3));
                // 0.5^2.2 is about 0.218 and 0.25^2.2 about 0.047; blue 1 stays 1.
                AssertColor((float)Math.Pow(0.5, 2.2), (float)Math.Pow(0.25, 2.2), 1f, 1f, Pixel(target));

                // Fast renders realtime frames: each update is a frame, up to the same sample count.
                using var fast = s.Api.CreateRenderer(null, RenderingMethodEnum.Fast, false, s.ContextId);
                // Creating the Fast renderer switches the context's technique to Realtime.
                Assert.Equal(StellarRenderTechnique.Realtime, s.Context.RenderTechnique);
                Assert.Equal(RenderResult.Completed, fast.Render(s.Target(), true, 3));
                Assert.Equal(3, fast.Iterations);

                // This method makes CreateRenderer throw.
                Assert.Throws<NotSupportedException>(() => s.Api.CreateRenderer(null, RenderingMethodEnum.AccurateWithLightCache, false, s.ContextId));
                // The half-built renderer's finalizer logs; it runs here, while the test output is open.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // The first renderer still answers afterwards, and a null target gives Error with
                // this message instead of an exception.
                Assert.Equal(RenderResult.Error, renderer.Render(null, false));
                Assert.Equal("Invalid RenderTarget", renderer.LastError.Message);
            }
        }

        [Fact]
        public void S3_ThreadedRenderReportsEachPassAndTheSkyChangesThePixels()
        {
            using (var s = new StellarTestScene("s3t"))
            {
                s.Declare(tx =>
                {
                    s.DeclareCamera(tx);
                    s.DeclareEnvironment(tx);
                    // The sky is declared but not used until the options point
                    // environment_function at sky_fn.
                    var sky = new Function { FunctionDecl = "mdl::base::sun_and_sky" };
                    sky.AssignAttribute("multiplier", 0.5f);
                    sky.AssignAttribute("rgb_unit_conversion", new Color3F(0.8f, 0.6f, 0.4f));
                    tx.DeclareShader(s.N("sky_fn"), sky);
                });
                var target = s.Target();
                // The render thread raises FrameReady, and the blocking collection hands each
                // result to the test thread in order.
                var results = new BlockingCollection<RenderResult>();
                using (var renderer = s.Api.CreateRenderer(null, RenderingMethodEnum.Accurate, false, s.ContextId))
                {
                    renderer.FrameReady += (sender, e) => results.Add(e.Result);
                    // BeginRender returns true, and the frames then arrive through FrameReady.
                    Assert.True(renderer.BeginRender(target, true));
                    // Three frames, two Rendering and then Completed, the same three passes as the
                    // synchronous test.
                    Assert.Equal(new[] { RenderResult.Rendering, RenderResult.Rendering, RenderResult.Completed }, NextRun(results));
                    AssertColor(0.6f, 1f, 1.8f, 1f, Pixel(target));

                    s.Declare(tx =>
                    {
                        var change = new Options();
                        change.AssignAttribute("environment_function", s.N("sky_fn"));
                        tx.ModifyOptions(s.N("options"), change);
                    });
                    Assert.True(renderer.BeginRender(target, true));
                    Assert.Equal(3, NextRun(results).Length);
                    // The multiplier 0.5 times the conversion colour (0.8, 0.6, 0.4) gives (0.4,
                    // 0.3, 0.2).
                    AssertColor(0.4f, 0.3f, 0.2f, 1f, Pixel(target));

                    // An invalid target ends the pass in Error, and the thread waits for the next
                    // BeginRender instead of repeating the error.
                    Assert.True(renderer.BeginRender(null, true));
                    Take(results, RenderResult.Error);
                    Thread.Sleep(300);
                    // One late frame is tolerated; a repeating error would add more within the 300
                    // ms.
                    Assert.True(results.Count <= 1, results.Count + " frames after the error");
                    Assert.True(renderer.BeginRender(target, true));
                    // A valid target afterwards runs normally again.
                    Assert.Equal(3, NextRun(results).Length);

                    renderer.Cancel(false);
                    // Take reads until a Cancelled frame arrives, taking any frames of the running
                    // pass before it as well.
                    Assert.Contains(RenderResult.Cancelled, Take(results, RenderResult.Cancelled));
                }
            }
        }

        [Fact]
        public void S4_ClusterConnectsToTheHeadRendersAndReportsTheLostConnection()
        {
            using (var s = new StellarTestScene("s4"))
            {
                s.Declare(tx =>
                {
                    s.DeclareCamera(tx);
                    s.DeclareEnvironment(tx);
                });
                var target = s.Target();
                var cluster = s.Api.ClusterManager;
                var statuses = new List<ClusterStatus>();
                // Records the status at each change, so the final check sees every transition in
                // order.
                cluster.StatusChanged += (sender, e) => statuses.Add(cluster.Status);
                // Port 0 lets the system pick a free port, read back from LocalEndpoint; the
                // cluster manager connects to this listener on localhost.
                var head = new TcpListener(IPAddress.Loopback, 0);
                head.Start();
                var port = ((IPEndPoint)head.LocalEndpoint).Port;
                try
                {
                    Assert.True(cluster.Connect("localhost", port, true));
                    Assert.Equal(ClusterStatus.Connected, cluster.Status);
                    Assert.NotNull(cluster.GetRenderer());

                    using var renderer = s.Api.CreateRenderer(null, RenderingMethodEnum.Cluster, false, s.ContextId);
                    // The cluster renderer completes at 3 samples with the same environment colour
                    // as the local renders.
                    Assert.Equal(RenderResult.Completed, renderer.Render(target, true, 3));
                    AssertColor(0.6f, 1f, 1.8f, 1f, Pixel(target));

                    cluster.Disconnect();
                    Assert.Null(cluster.GetRenderer());
                    // After Disconnect, the existing renderer reports Error with
                    // ClusterConnectionLost instead of throwing.
                    Assert.Equal(RenderResult.Error, renderer.Render(target, true));
                    Assert.Equal(RendererErrorCodeEnum.ClusterConnectionLost, renderer.LastError.ErrorCode);
                }
                finally
                {
                    // Stopping the listener in finally frees the port even when an assertion
                    // fails.
                    head.Stop();
                }

                // Nothing listens on the port any more, so Connect returns false.
                Assert.False(cluster.Connect("localhost", port, true));
                // Only two changes were raised, for the connect and the disconnect; the failed
                // attempt adds none.
                Assert.Equal(new[] { ClusterStatus.Connected, ClusterStatus.NotConnected }, statuses.ToArray());
            }
        }

        [Fact]
        public void S5_MdlModuleImportDescribesItsMaterialsAndTheDistillerFillsTheData()
        {
            using (var s = new StellarTestScene("s5"))
            {
                // The module is named from the root with a leading slash and has exactly one
                // material definition.
                var info = s.Api.MdlImporter.ImportMdlModuleInfo("/bs_plastic", false);
                var definition = info.MaterialDefinitionList.Single();
                Assert.Equal("bs_plastic::bs_plastic", definition.MaterialDefinitionName);
                Assert.Equal(new Color3F(0.8f), definition.GenericMaterialAttributeSet.Attributes["diffuse_color"].Value);
                Assert.True(definition.GenericMaterialAttributeSet.Attributes["ior"].IsUniform);

                var data = new MDLDistillerData();
                s.Declare(tx =>
                {
                    tx.DeclareShaderGraph(s.N("plastic"), new ShaderGraph { ShaderGraphDecl = "::bs_plastic::bs_plastic" });
                    tx.DeclareMaterial(s.N("plastic"), new Material());
                    // The distiller runs inside the transaction and fills data through the ref
                    // parameter.
                    tx.ProcessMDLDistiller(s.N("plastic"), 64, 64, ref data);
                });
                // The distilled diffuse matches the module's diffuse_color of 0.8 found by the
                // import above.
                Assert.Equal(new Float3(0.8f, 0.8f, 0.8f), data.DiffuseColor);
                Assert.Equal(0.3f, data.GlossyRoughness);
                Assert.Equal(1.5f, data.IndexOfRefraction);

                // The module is one of the engine's own (msl_shaders/bs_*), so the material is an MDL one.
                var material = s.Scene.Materials.Get(s.N("plastic"));
                // The material comes out as an MDL material, and the distilled roughness of 0.3 is
                // also its roughness parameter.
                Assert.IsType<StellarVizMdlMaterial>(material);
                Assert.Equal(0.3f, material.Handle.Params["roughness"]);

                // A diffuse texture with a lookup gets a texture slot in the graph, bound with its wrap modes.
                s.Declare(tx =>
                {
                    // A single-pixel image is enough, since only the texture binding is checked.
                    tx.DeclareImage(s.N("wood"), new Image { Resolution = new Int2(1, 1), LDRColorData = new byte[] { 200, 100, 50, 255 } });
                    tx.DeclareTexture(s.N("wood"), new Texture { Image = s.N("wood") });
                    tx.DeclareShaderGraph(s.N("wooden"), new ShaderGraph { ShaderGraphDecl = "::bs_plastic::bs_plastic" });
                    tx.ModifyShaderGraph(s.N("wooden"), Graph(("diffuse", new Color3F(1f))));
                    tx.DeclareShader(s.N("node"), new Function());
                    // The lookup function carries wrap_u 2 and feeds the node's s input; the node
                    // feeds the graph's diffuse input.
                    tx.DeclareShader(s.N("lookup"), Function("wrap_u", 2));
                    tx.CreateShaderConnection(s.N("node"), s.N("wooden"), "diffuse", "out");
                    tx.CreateShaderConnection(s.N("lookup"), s.N("node"), "s", "out");
                    // The material turns texturing on for the Diffuse channel with the wood
                    // texture.
                    tx.DeclareMaterial(s.N("wooden"), new Material
                    {
                        Textures = new Dictionary<TextureChannel, TextureData>
                        {
                            { TextureChannel.Diffuse, new TextureData { Texture = s.N("wood"), Operations = new TextureOperations { EnableTexturing = true } } }
                        }
                    });
                });
                var wooden = s.Scene.Materials.Get(s.N("wooden")).Handle;
                // The graph's diffuse_texture parameter refers to the same handle that the context
                // registered for the wood texture.
                Assert.Same(StellarVizContext.Textures.Get(s.N("wood")).Handle, ((StellarTextureRef)wooden.Params["diffuse_texture"]).Texture);
                Assert.Equal((3, 2), wooden.TextureFields["diffuse_texture"].Wrap);
                Assert.Null(wooden.TextureFields["diffuse_texture"].UVMatrix.Value.Z);

                // A module that does not exist makes the import throw FileNotFoundException.
                Assert.Throws<FileNotFoundException>(() => s.Api.MdlImporter.ImportMdlModuleInfo("/no_such_module", false));
            }
        }

        [Fact]
        public void S6_TilesRenderThroughTheCameraWindowIntoTheirPlaceInTheFrame()
        {
            using (var s = new StellarTestScene("s6"))
            {
                s.Declare(tx =>
                {
                    s.DeclareCamera(tx);
                    s.DeclareEnvironment(tx);
                });
                var target = (StellarVizRenderTarget)s.Target();
                using var renderer = s.Api.CreateRenderer(null, RenderingMethodEnum.Accurate, false, s.ContextId);

                // 64x36 in tiles 32 wide gives two columns and two rows, four tiles; tiles[1]
                // spans rows 0..17, so the 36 rows are split in half.
                var tiles = s.Api.CreateTileSplitter().Split(new Int2(64, 36), new Int2(32, 32));
                Assert.Equal(4, tiles.Count);
                var tile = tiles[1];
                // Corners are inclusive: x 32..63 and y 0..17 make a 32x18 tile.
                Assert.Equal((new Int2(32, 0), new Int2(63, 17)), (tile.BL, tile.TR));

                s.Declare(tx =>
                {
                    var camera = Camera();
                    (camera.WindowXL, camera.WindowXH, camera.WindowYL, camera.WindowYH) = (tile.BL.X, tile.TR.X, tile.BL.Y, tile.TR.Y);
                    // The camera window is set to the tile's corners, so the engine renders only
                    // that region.
                    tx.ModifyCamera(s.N("cam"), camera);
                });
                Assert.Equal(RenderResult.Completed, renderer.Render(target, true, 3));
                var buffer = target.StellarSharedBuffer(Daldarix.Common.Interfaces.Framework.RenderLayers.Color, 0);
                // The shared colour buffer has the tile's size, not the frame's.
                Assert.Equal((32, 18), (buffer.Width, buffer.Height));
                // As fractions of the 64x36 frame: x starts at 32/64 = 0.5, y at 0, and the width
                // 32/64 and height 18/36 are both 0.5.
                Assert.Equal((0.5f, 0f, 0.5f, 0.5f), s.Context.StellarRenderConfig(0).RenderRegion);

                // Pixel indices are y * 64 + x: 31 is just left of the tile and stays transparent
                // black, and 32 is the tile's first column.
                AssertColor(0f, 0f, 0f, 0f, Pixel(target, 31));
                AssertColor(0.6f, 1f, 1.8f, 1f, Pixel(target, 32));
                // 17 * 64 + 63 is the tile's far corner (63, 17); 18 * 64 + 32 is the next row up,
                // outside the tile.
                AssertColor(0.6f, 1f, 1.8f, 1f, Pixel(target, 17 * 64 + 63));
                AssertColor(0f, 0f, 0f, 0f, Pixel(target, 18 * 64 + 32));
            }
        }

        /// <summary>
        /// A decal named "decal" with the material "sticker", projected through the shaders "proj"
        /// and "coord", and its instance "decal_inst" in the root group.
        /// </summary>
        private static void DeclareStickerDecal(StellarTestScene s, ITransactionApi tx)
        {
            tx.DeclareShader(s.N("proj"), Function("transform", Matrix44.Identity));
            tx.DeclareShader(s.N("coord"), Function("projection_type", 0));
            // These bounds are what the S2 tests see as (-1, -2, -3) in the engine's decal.
            var decal = new Decal
            {
                ProjectionReference = s.N("proj"), CoordinateProjectionReference = s.N("coord"),
                BoundsMin = new Float3(-4f, -3f, -8f), BoundsMax = new Float3(4f, 3f, 8f)
            };
            decal.AssignAttribute("material", s.N("sticker"));
            tx.DeclareDecal(s.N("decal"), decal);
            s.Place(tx, "decal_inst", s.N("decal"));
        }

        /// <summary>
        /// Builds a Function with a single attribute, for the shaders that need only one setting.
        /// </summary>
        private static Function Function(string key, object value)
        {
            var function = new Function();
            function.AssignAttribute(key, value);
            return function;
        }

        /// <summary>
        /// The frames of the next run: from its first Rendering frame to its Completed one. The render
        /// thread can report a finished image once more before it waits, so frames before are skipped.
        /// </summary>
        private static RenderResult[] NextRun(BlockingCollection<RenderResult> results)
        {
            // Take returns everything up to the next Completed; dropping the frames before the
            // first Rendering removes a finished image reported again from the previous run.
            var run = Take(results, RenderResult.Completed).SkipWhile(r => r != RenderResult.Rendering).ToArray();
            // If nothing but that repeat was taken, the run has not started yet, so the next one
            // is read.
            return run.Length > 0 ? run : NextRun(results);
        }

        private static List<RenderResult> Take(BlockingCollection<RenderResult> results, RenderResult last)
        {
            var taken = new List<RenderResult>();
            do
            {
                // Each frame must arrive within ten seconds, or the assertion fails instead of
                // blocking the test.
                Assert.True(results.TryTake(out var result, TimeSpan.FromSeconds(10)));
                taken.Add(result);
            }
            while (taken.Last() != last);

            return taken;
        }
    }
}
