/*
 * Drives the ProRender adapter end to end through the ProRenderScene fixture and checks the
 * results. Each test builds a scene, declares a camera and options through transactions, and
 * flushes them. It then renders into a target and inspects the transaction state, canvas filters,
 * pixel bytes or values read back from the native context. Transactions are disposed or committed,
 * and the scene is flushed, before state is read or the next render runs. The private helpers at
 * the end move the camera instance, read the ray-cast epsilon from the main context, and build a
 * fully populated DsPbr material.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.Rendering.ApplicationLayer;
using FireRender.LANLETRA.RenderEngine.Core;
using LANLETRA.ProRender.Adapter;
using LANLETRA.ProRender.Adapter.Materials;
using LANLETRA.ProRender.Adapter.Mocks;
using LANLETRA.ProRender.Adapter.RenderTargets;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Xunit;

namespace LANLETRA.ProRender.Tests
{
    public class ProRenderApiTests
    {
        /// <summary>
        /// Camera position shared by most tests and passed to Declare as the camera instance
        /// position; R2 reads it back from RootCamera as (0, 1, 5).
        /// </summary>
        private static readonly Float3 CameraPosition = new Float3(0, 1, 5);

        [Fact]
        public void R1_HybridProFindsTheSystemGpuByLuidAndAppliesTheProRenderCudaThreshold()
        {
            using (var scene = new ProRenderScene())
            {
                var api = scene.Api;
                // Single() both picks the one required GPU and asserts that the requirements list
                // exactly one device.
                var gpu = api.Details.Requirements.GpuRequirements.Keys.Single();

                Assert.True(api.IsInitialized);
                Assert.Equal(1, api.GetNumberOfGpus());
                var id = api.GetGpuIdByIndex(0);
                Assert.True(api.IsGpuEnabled(id));
                // Ties the API's enabled GPU to the requirement entry: its reported memory size
                // must equal the dedicated video memory of the device in the requirements.
                Assert.Equal(gpu.DedicatedVideoMemory, ((Daldarix.Common.Base.Types.Interfaces.GpuDevice)api.GetGpus().Single()).MemorySize);
                Assert.Equal(new[] { RenderingMethodEnum.RM_PROGRESSIVE }, api.AvailableRenderModes);
                // Progressive is the only render mode, and its supported layers are exactly the
                // colour and contour AOVs, in that order.
                Assert.Equal(new List<RenderLayers> { RenderLayers.ColourAov, RenderLayers.ContourAov }, api.Details.SupportedRenderLayers[RenderingMethodEnum.RM_PROGRESSIVE]);

                // The CUDA check is the NvidiaComputeCapability entry; the test expects it to
                // require "6.0" and to be both shown and reported Supported for this GPU.
                var cuda = api.Details.Requirements.GpuRequirements.Values.Single().Single(e => e.Type == RequirementType.NvidiaComputeCapability);
                Assert.Equal("6.0", cuda.RequiredValueStr);
                Assert.True(api.ShowRequirementEntry(gpu, cuda, RenderingMethodEnum.RM_PROGRESSIVE));
                Assert.Equal(CapabilityLevel.Supported, api.SupportsRequirementEntry(gpu, cuda, RenderingMethodEnum.RM_PROGRESSIVE));
            }
        }

        [Fact]
        public void R2_TransactionDeclaresTheSceneOnTheContextRenderLoop()
        {
            using (var scene = new ProRenderScene())
            {
                // The max-samples option of 40 becomes LimitIterations; the 64-pixel tile width is
                // checked without any option setting it.
                scene.Declare(ProRenderScene.Camera(), CameraPosition, ("progressive_rendering_max_samples", 40));

                Assert.NotNull(scene.State.RootCamera);
                Assert.Equal(new Vector3(0, 1, 5), scene.State.RootCamera.GetPosition());
                Assert.Equal(64, scene.State.Tile.Width);
                Assert.Equal(40, scene.State.LimitIterations);
                // The materials named "red" and "glass" must already be converted, to matte and
                // glass respectively.
                Assert.True(scene.State.TryGetMaterial("red", out _, out var red));
                Assert.IsType<RprMatteMaterial>(red);
                Assert.True(scene.State.TryGetMaterial("glass", out _, out var glass));
                Assert.IsType<RprGlassMaterial>(glass);

                // A thumbnail context declaring an image under a name the main context holds replaces it.
                string name;
                // Disposing the transaction commits the image on the main context, and Flush
                // applies it before the thumbnail transaction redeclares the same name.
                using (var tx = scene.Api.CreateTransaction())
                {
                    name = ProRenderScene.Image(tx, 1f, 1f, 1f);
                }
                scene.Flush();
                var black = new Image { Resolution = new Int2(1, 1), HDRColorData = new[] { 0f, 0f, 0f, 1f } };
                using (var tx = scene.Api.CreateTransaction("thumbnail_scene_images"))
                {
                    tx.DeclareImage(name, black);
                }
                // TryGetImage is called on the type, so the image store is shared across contexts;
                // Assert.Same requires the stored object to be the very instance passed in.
                Assert.True(RprTransactionState.TryGetImage(name, out var image));
                Assert.Same(black, image);
            }
        }

        [Fact]
        public void ReDeclaringAGroupWithoutAMemberHidesOnlyThatMember()
        {
            using (var scene = new ProRenderScene())
            {
                scene.Declare(ProRenderScene.Camera(), CameraPosition);
                // Reads the private _shapes field by reflection; the same dictionary instance is
                // checked again after the second flush, so later flag changes are visible through
                // it.
                var shapes = (Dictionary<string, RprShapeBase>)typeof(RprTransactionState)
                    .GetField("_shapes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scene.State);
                Assert.True(shapes["floorInstance"].GetFlag(Rpr.ShapeInfo.VISIBILITY_PRIMARY_ONLY_FLAG));

                using (var tx = scene.Api.CreateTransaction())
                {
                    // The root group is redeclared without floorInstance, so only the floor loses
                    // primary visibility while the pane keeps it.
                    tx.DeclareGroup("root", new Group { Attached = { "paneInstance", "lightInstance" } });
                }
                scene.Flush();

                Assert.False(shapes["floorInstance"].GetFlag(Rpr.ShapeInfo.VISIBILITY_PRIMARY_ONLY_FLAG));
                Assert.True(shapes["paneInstance"].GetFlag(Rpr.ShapeInfo.VISIBILITY_PRIMARY_ONLY_FLAG));
            }
        }

        [Fact]
        public void AShapeNormalizesTheNormalsOfItsMesh()
        {
            using (var scene = new ProRenderScene())
            {
                scene.Declare(ProRenderScene.Camera(), CameraPosition);
                // The normals have lengths 3, 0.5 and 5, so normalising gives (0, 1, 0), (0, 1, 0)
                // and (4/5, 0, 3/5); the third is checked on X = 0.8 to five decimals.
                var mesh = new TriangleMesh
                {
                    Vertices = { new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(0, 0, 1) },
                    Normals = { new Float3(0, 3, 0), new Float3(0, 0.5f, 0), new Float3(4, 0, 3) },
                    UVs = { new Float2(0, 0), new Float2(1, 0), new Float2(0, 1) },
                    Faces = { new Int3(0, 1, 2) },
                };
                using (var tx = scene.Api.CreateTransaction())
                {
                    tx.DeclareTriangleMesh("tilted", mesh);
                    tx.DeclareInstance("tiltedInstance", new Instance { Attached = "tilted" });
                }
                scene.Renderer().Render(scene.Target(), false);

                // The asserts read the caller's mesh object, so normalisation is expected to
                // change its Normals list in place.
                Assert.Equal(new Float3(0, 1, 0), mesh.Normals[0]);
                Assert.Equal(new Float3(0, 1, 0), mesh.Normals[1]);
                Assert.Equal(0.8f, mesh.Normals[2].X, 5);
            }
        }

        [Fact]
        public void R3_RenderWithPostProcessingGivesTheEnvironmentAndFollowsItsChange()
        {
            using (var scene = new ProRenderScene())
            {
                // Enables the denoiser from iteration 2 and bloom filtering, so the first render
                // passes through the post-processing path.
                scene.Declare(ProRenderScene.Camera(), CameraPosition, ("post_denoiser_enabled", true), ("post_denoiser_start_iteration", 2), ("iray_bloom_filtering", true));
                var target = scene.Target();
                var renderer = scene.Renderer();

                Assert.Equal(RenderResult.Completed, renderer.Render(target, false));
                var pixels = ProRenderScene.Pixels(target);
                // The first and last four bytes must match, so the environment fills the frame
                // uniformly as RGBA bytes.
                Assert.Equal(new byte[] { 51, 102, 204, 255 }, pixels.Take(4));
                Assert.Equal(new byte[] { 51, 102, 204, 255 }, pixels.Skip(pixels.Length - 4));

                using (var tx = scene.Api.CreateTransaction())
                {
                    var sunset = ProRenderScene.Image(tx, 1f, 0.6f, 0.2f);
                    // Pointing env_hdri at the new image swaps the environment. Its colour (1,
                    // 0.6, 0.2) times 255 gives the expected bytes 255, 153, 51.
                    tx.ModifyAttributes("options", ProRenderScene.With(new AttributeSet(), ("env_hdri", new Ref { Reference = sunset })));
                }
                scene.Flush();
                renderer.Render(target, false);

                Assert.Equal(new byte[] { 255, 153, 51, 255 }, ProRenderScene.Pixels(target).Take(4));

                // An invalid target ends the render in Error, so the next queued render is taken.
                Assert.Equal(RenderResult.Error, renderer.Render(null, false));
                // After a failed render the renderer stays in Error status until another render
                // starts.
                Assert.Equal(RendererStatus.Error, renderer.Status);
                var frame = new ManualResetEventSlim();
                // BeginRender runs asynchronously, so completion is observed through FrameReady
                // and a 10-second wait rather than a return value.
                renderer.FrameReady += (sender, e) => frame.Set();
                Assert.True(renderer.BeginRender(target, false));
                Assert.True(frame.Wait(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void R4_TileSplitterCutsTilesOnEvenEdges()
        {
            using (var scene = new ProRenderScene())
            {
                // Splitting 101 x 50 with a 40 x 40 maximum gives 3 columns and 2 rows, listed row
                // by row from the bottom.
                var tiles = scene.Api.CreateTileSplitter().Split(new Int2(101, 50), new Int2(40, 40));

                // Every inner edge is even: columns start at 0, 34 and 68, so the widths are 34,
                // 34 and 33 (summing to 101). Rows start at 0 and 24, and the top row ends at the
                // inclusive coordinate 49.
                Assert.Equal(new[] { 0, 34, 68, 0, 34, 68 }, tiles.Select(t => t.BL.X));
                Assert.Equal(new[] { 0, 0, 0, 24, 24, 24 }, tiles.Select(t => t.BL.Y));
                Assert.Equal(new[] { 34, 34, 33 }, tiles.Take(3).Select(t => t.Width));
                Assert.Equal(49, tiles.Last().TR.Y);
            }
        }

        [Fact]
        public void R5_WithoutAUsableGpuTheApiHandsOutNullObjects()
        {
            // With no usable GPU the API reports zero GPUs and hands out mock transaction, target,
            // renderer and buffer objects.
            using (var scene = new ProRenderScene(new ProRenderScene.NoGpu()))
            {
                var api = scene.Api;
                Assert.Equal(0, api.GetNumberOfGpus());

                // Commit is called directly here rather than through disposal, on the mock
                // transaction.
                var tx = api.CreateTransaction();
                tx.DeclareCamera("camera", ProRenderScene.Camera());
                tx.Commit();
                var target = api.CreateRenderTarget(RenderTargetOptions.Default);
                var renderer = api.CreateRenderer("scene", RenderingMethodEnum.RM_PROGRESSIVE, false);

                Assert.IsType<TransactionApiMock>(tx);
                Assert.IsType<RenderTargetMock>(target);
                Assert.IsType<RendererMock>(renderer);
                Assert.IsType<RenderTargetBufferMock>(api.CreateRenderTargetBuffer());
                // The mock renderer reports Completed even for a restart, while the mock target
                // exposes a null data pointer and no render loop is created.
                Assert.Equal(RenderResult.Completed, renderer.Render(target, true));
                Assert.Equal(IntPtr.Zero, target.GetData(0, 0));
                Assert.Empty(api.RenderLoops);
            }
        }

        [Fact]
        public void EachMaterialKindBecomesItsOwnConversionAndDecalsWin()
        {
            // Pairs each user material with the conversion type it must produce. Index i becomes
            // the name "material" + i, so material4 is the matte with the known diffuse colour.
            var kinds = new (UserMaterial Material, Type Expected)[]
            {
                (new AnisotropicMaterial(), typeof(RprAnisotropicMaterial)),
                (new BackscatterMaterial(), typeof(RprBackscatterMaterial)),
                (new ColorMaterial(), typeof(RprColorMaterial)),
                (new GlassMaterial(), typeof(RprGlassMaterial)),
                (new MatteMaterial { DiffuseColor = new Color3F(0.5f, 0.25f, 1f) }, typeof(RprMatteMaterial)),
                (new MetalMaterial(), typeof(RprMetalMaterial)),
                (new MetallicPaintMaterial(), typeof(RprMetallicPaintMaterial)),
                (new PaintMaterial(), typeof(RprPaintMaterial)),
                (new PlasticMaterial(), typeof(RprPlasticMaterial)),
                (new SubsurfaceMaterial(), typeof(RprSubsurfaceMaterial)),
                (new ThinFilmMaterial(), typeof(RprThinFilmMaterial)),
                (new GenericMaterial(), typeof(RprGenericMaterial)),
                (new GenericAxfMaterial(), typeof(RprGenericAxfMaterial)),
                (new GenericMdlMaterial(), typeof(RprGenericMdlMaterial)),
                (new PbrMaterial(), typeof(RprPbrMaterial)),
                (DsPbr(), typeof(RprDspbrMaterial)),
                // HybridPro has no toon closure node, so toon falls back to the default material.
                (new ToonMaterial(), typeof(RprDefaultMaterial)),
            };
            using (var scene = new ProRenderScene())
            {
                scene.Declare(ProRenderScene.Camera(), CameraPosition);
                using (var tx = scene.Api.CreateTransaction())
                {
                    for (var i = 0; i < kinds.Length; i++)
                    {
                        tx.DeclareMaterial("material" + i, new Material { UserMaterial = kinds[i].Material });
                    }
                    // The decal_material attribute makes even a matte convert to RprDecalMaterial,
                    // overriding its kind.
                    tx.DeclareMaterial("decal", ProRenderScene.With(new Material { UserMaterial = new MatteMaterial() }, ("decal_material", true)));
                }
                scene.Flush();

                for (var i = 0; i < kinds.Length; i++)
                {
                    Assert.True(scene.State.TryGetMaterial("material" + i, out _, out var material));
                    Assert.IsType(kinds[i].Expected, material);
                }
                Assert.True(scene.State.TryGetMaterial("decal", out _, out var decal));
                Assert.IsType<RprDecalMaterial>(decal);

                // A matte colour is linearised onto the uber diffuse input.
                scene.State.TryGetMaterial("material4", out _, out var matte);
                // The uber diffuse input holds InvGamma of the declared colour, not the raw
                // values, so the conversion linearises sRGB colours.
                var diffuse = (RprFloatValue)matte.MaterialNode.GetInput(Rpr.MaterialInput.UBER_DIFFUSE_COLOR);
                var linear = new Color3F(0.5f, 0.25f, 1f).InvGamma();
                Assert.Equal(new[] { linear.R, linear.G, linear.B }, new[] { diffuse.X, diffuse.Y, diffuse.Z });
            }
        }

        [Fact]
        public void CameraAndOptionsPostProcessingSettingsReachTheCanvasFilters()
        {
            // Camera-side mip_* attributes feed the tone-map filter; the whitepoint is a colour
            // while the others are floats.
            var camera = ProRenderScene.With(ProRenderScene.Camera(), ("mip_film_iso", 200f), ("mip_f_number", 8f), ("mip_gamma", 2.2f),
                ("mip_whitepoint", new Color3F(1f, 0.9f, 0.8f)), ("mip_vignetting", 0.3f));
            using (var scene = new ProRenderScene())
            {
                // Options-side attributes: the bloom radius, the shadow intensity for the compose
                // filter, and a denoiser start iteration of 2.
                scene.Declare(camera, CameraPosition, ("iray_bloom_filtering", true), ("iray_bloom_filtering_radius", 2f), ("env_shadowIntensity", 0.5f),
                    ("post_denoiser_enabled", true), ("post_denoiser_start_iteration", 2));
                var target = scene.Target();
                scene.Renderer().Render(target, false);

                // The beauty canvas of the first layer carries both the tone-map and the
                // colour/shadow/reflection compose filters checked below.
                var canvas = (BeautyCanvas)((RprRenderTarget)target).Layers[0].Canvases[0];
                Assert.Equal(200f, canvas.ToneMap.GetFilmIso());
                Assert.Equal(8f, canvas.ToneMap.GetFNumber());
                Assert.Equal(2.2f, canvas.ToneMap.GetGamma());
                Assert.Equal(0.3f, canvas.ToneMap.GetVignetting());
                Assert.Equal(new Color3F(1f, 0.9f, 0.8f), canvas.ToneMap.GetWhitepoint());
                Assert.Equal(0.5f, canvas.ComposeColorShadowReflection.GetShadowIntensity());
                // The not-refractive background weight is expected to be 0 with these settings.
                Assert.Equal(0f, canvas.ComposeColorShadowReflection.GetNotRefractiveBackgroundColorWeight());

                var settings = scene.State.PostProcessing;
                Assert.True(settings.Bloom.Enabled);
                // The declared radius of 2 is scaled by 0.13 to 0.26, and the intensity is
                // expected to be 0.61 although no intensity attribute is declared.
                Assert.Equal(2f * 0.13f, settings.Bloom.Radius);
                Assert.Equal(0.61f, settings.Bloom.Intensity);
                Assert.Equal(2, settings.Denoiser.StartIteration);
                // Dirty is false after the render, so the post-processing settings were applied
                // and not left pending.
                Assert.False(settings.Dirty);
            }
        }

        [Fact]
        public void AMultiCanvasTargetGetsOneCanvasPerLayerFlag()
        {
            using (var scene = new ProRenderScene())
            {
                scene.Declare(ProRenderScene.Camera(), CameraPosition);
                var target = scene.Target();
                // Beauty | Alpha yields two canvases in that order, and canvas index 1 returns
                // non-null data after rendering.
                target.SetMultiCanvases(RenderLayers.Beauty | RenderLayers.Alpha);
                scene.Renderer().Render(target, false);

                Assert.Equal(2, target.CanvasCount);
                Assert.Equal(new[] { typeof(BeautyCanvas), typeof(AlphaCanvas) }, ((RprRenderTarget)target).Layers[0].Canvases.Select(c => c.GetType()));
                Assert.Equal(new byte[] { 51, 102, 204, 255 }, ProRenderScene.Pixels(target).Take(4));
                Assert.NotEqual(IntPtr.Zero, target.GetData(1, 0));
            }
        }

        [Fact]
        public void ATileNarrowsTheSensorShiftsTheLensAndOffsetsTheCompose()
        {
            // The right half of the bottom half of a 100 x 50 picture: 50 x 25 pixels from (50, 0).
            var camera = ProRenderScene.Camera(100, 50);
            // WindowXL = 50 and the inclusive WindowYH = 24 give a window 50 wide and 25 high,
            // starting at (50, 0).
            camera.WindowXL = 50;
            camera.WindowYH = 24;
            using (var scene = new ProRenderScene())
            {
                scene.Declare(camera, CameraPosition);
                var target = scene.Target(100, 50);
                scene.Renderer().Render(target, false);

                // Half the width and half the height halve the sensor to 24 x 12. The lens shifts
                // half a tile right and half down to the bottom-right quarter, and the compose
                // offset is the window origin (50, 0).
                Assert.Equal(new Vector2(24f, 12f), scene.State.RootCamera.GetSensorSize());
                Assert.Equal(new Vector2(0.5f, -0.5f), scene.State.RootCamera.GetLensShift());
                Assert.Equal(new Int2(50, 25), ((RprRenderTarget)target).TileSize);
                ((BeautyCanvas)((RprRenderTarget)target).Layers[0].Canvases[0]).ComposeColorShadowReflection.GetTileOffset(out var x, out var y);
                Assert.Equal((50u, 0u), (x, y));
            }
        }

        [Fact]
        public void IterationsPerCallAreOneOneOneSixteenThenThirtyTwoCutAtTheLimit()
        {
            using (var scene = new ProRenderScene())
            {
                scene.Declare(ProRenderScene.Camera(), CameraPosition, ("progressive_rendering_max_samples", 60));
                var target = scene.Target();
                var renderer = scene.Renderer();

                // Each Render call adds 1, 1, 1, 16 and 32 iterations, giving totals of 1, 2, 3,
                // 19 and 51; the sixth call adds only 9 to stop at the limit of 60.
                var results = Enumerable.Range(0, 6).Select(_ => (renderer.Render(target, false), renderer.Iterations)).ToList();

                Assert.Equal(new[] { 1, 2, 3, 19, 51, 60 }, results.Select(r => r.Iterations));
                Assert.Equal(RenderResult.Completed, results[4].Item1);
                // Only the call that reaches the limit returns Finished, which also leaves the
                // renderer Stopped.
                Assert.Equal(RenderResult.Finished, results[5].Item1);
                Assert.Equal(RendererStatus.Stopped, renderer.Status);

                // Rendering with restart set resets the count, so a single call afterwards leaves
                // exactly one iteration.
                renderer.Render(target, true);
                Assert.Equal(1, renderer.Iterations);
            }
        }

        [Fact]
        public void RayCastEpsilonGrowsWithCameraDistanceWithinBoundsAndIsFixedForOrthographic()
        {
            using (var scene = new ProRenderScene())
            {
                // The camera sits 100 units away, so t is about 0.010. The expected epsilon
                // interpolates from 1e-5 towards 1e-1 by t, giving about 0.00101.
                scene.Declare(ProRenderScene.Camera(), new Float3(0, 0, 100));
                var target = scene.Target();
                var renderer = scene.Renderer();
                renderer.Render(target, false);
                var t = (100f + 0.019998001f) / 10000f;
                Assert.Equal((1 - t) * 1e-5f + t * 1e-1f, RayCastEpsilon(scene), 6);

                // At a distance of 1e6, t exceeds 1 and the epsilon clamps to the upper bound 0.1.
                Move(scene, new Float3(0, 0, 1e6f));
                renderer.Render(target, true);
                Assert.Equal(0.1f, RayCastEpsilon(scene));

                // An orthographic camera is expected to get a fixed 0.01 whatever its distance.
                var orthographic = ProRenderScene.Camera();
                orthographic.Orthographic = true;
                orthographic.OrthoHeight = 2;
                using (var tx = scene.Api.CreateTransaction())
                {
                    tx.ModifyCamera("camera", orthographic);
                }
                scene.Flush();
                renderer.Render(target, true);
                Assert.Equal(0.01f, RayCastEpsilon(scene));
            }
        }

        /// <summary>
        /// Replaces the camera instance transform with an unrotated one whose D row is the new
        /// position, then flushes so the next render sees it.
        /// </summary>
        private static void Move(ProRenderScene scene, Float3 position)
        {
            using (var tx = scene.Api.CreateTransaction())
            {
                tx.SetInstanceTransform("cameraInstance", new InstanceTransform { Transform = new Matrix34 { A = new Float3(1, 0, 0), B = new Float3(0, 1, 0), C = new Float3(0, 0, 1), D = position } });
            }
            scene.Flush();
        }

        /// <summary>
        /// Queries the main context directly, writing into a local float through its address with
        /// size sizeof(float); Rpr.Check validates the returned status before the value is used.
        /// </summary>
        private static unsafe float RayCastEpsilon(ProRenderScene scene)
        {
            float epsilon;
            Rpr.Check(Rpr.ContextGetInfo(scene.Api.GetContext(RprApi.MainContextId).Rpr.Ptr, Rpr.ContextInfo.RAY_CAST_EPSILON, sizeof(float), (IntPtr)(&epsilon), out _));
            return epsilon;
        }

        /// <summary>
        /// Builds a DsPbr material with every parameter set, each dictionary entry becoming one
        /// MaterialParameterItem with the key as its name.
        /// </summary>
        private static DsPbrMaterial DsPbr()
        {
            var white = new Color3F(1f, 1f, 1f);
            var values = new Dictionary<string, object>
            {
                ["albedo"] = new Color3F(0.5f, 0.5f, 0.5f), ["metallic"] = 0f, ["roughness"] = 0.5f, ["anisotropy"] = 0f, ["anisotropyRotation"] = 0f,
                ["translucencyColor"] = white, ["translucency"] = 0f, ["transparency"] = 0f, ["cutoutOpacity"] = 1f, ["specular"] = 0.5f,
                ["specularTint"] = white, ["sheenColor"] = white, ["sheenRoughness"] = 0f, ["flakeCoverage"] = 0f, ["flakeColor"] = white,
                ["flakeSize"] = 1f, ["flakeRoughness"] = 0f, ["flipFlop"] = 0f, ["flipFlopColor"] = white, ["clearcoat"] = 0f,
                ["clearcoatRoughness"] = 0f, ["emissionColor"] = white, ["emissionValue"] = 0f,
                ["emissionMode"] = new DsPbrEnum { StrRep = "LUMINOUS_EMITTANCE" }, ["emissionEnergyNormalization"] = false,
                ["thinWalled"] = false, ["ior"] = 1.5f, ["attenuationColor"] = white, ["attenuationDistance"] = 1f,
                ["subsurfaceColor"] = white, ["subsurfaceAnisotropy"] = 0f,
            };
            return new DsPbrMaterial { MaterialParameterItemList = values.Select(v => new MaterialParameterItem { ParameterName = v.Key, ParameterValue = v.Value }).ToList() };
        }
    }
}
