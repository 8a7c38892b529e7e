/*
 * xUnit tests drive a StellarTestScene through declare transactions, then inspect the Stellar
 * adapter objects it builds: per-layer render graphs and shared buffers of a
 * StellarVizRenderTarget, cameras, lights, materials and meshes. Each test opens a scene in a
 * using block, so the scene is disposed when the test ends. Items are declared under names from
 * s.N and read back through the scene's item collections. Expected sizes assume the scene's 64x36
 * frame, as the buffer and sensor checks show. Two helpers walk a canvas's step chain and build
 * lights from shape, type and size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Raytrace.Data.DsPbr;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.Raytrace.Stellar.Adapter.Buffer;
using Daldarix.Raytrace.Stellar.Adapter.Data;
using Xunit;
using static Daldarix.Raytrace.Stellar.StellarStepType;
using static Daldarix.Raytrace.Stellar.Adapter.Tests.StellarTestScene;

namespace Daldarix.Raytrace.Stellar.Adapter.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, so scenes from these tests do not
    /// overlap in shared state such as the static StellarVizContext.Textures.
    /// </summary>
    [Collection("Stellar")]
    public class StellarRuleTests
    {
        /// <summary>
        /// Checks that stereo gives one render graph per layer and that each supported canvas gets
        /// a depth buffer at every downscale level. It also checks the step order from sink to
        /// source for the beauty, AO and depth canvases.
        /// </summary>
        [Fact]
        public void RenderGraphIsBuiltPerLayerAndDownscaleLevelWithEachCanvasChain()
        {
            using (var s = new StellarTestScene("graph"))
            {
                s.Declare(tx =>
                {
                    tx.DeclareCamera(s.N("cam"), Camera());
                    tx.DeclareInstance(s.N("cam_inst"), new Instance { Attached = s.N("cam") });
                    // The denoiser option and the toon update are set so that the chains asserted
                    // below include DENOISING_STEP and TOON_STEP.
                    s.DeclareEnvironment(tx, options => options.AssignAttribute("post_denoiser_enabled", true));
                    tx.UpdateToon(true, RenderLayers.SHADOWS, new Color3F(0f), 3f);
                });
                // Stereo renders two layers, with the default raytracing technique only.
                s.Context.RenderTechnique = StellarRenderTechnique.DefaultRaytracing;
                // Stereo is turned on after the technique is set, which yields the two layers
                // asserted below.
                s.Declare(tx => tx.UpdateStereo(true));
                var target = (StellarVizRenderTarget)s.Target();
                // CRYPTOMATTE is requested too, yet the next assert expects only beauty, AO and
                // depth in Canvases.
                target.SetMultiCanvases(RenderLayers.LAYER_BEAUTY | RenderLayers.LAYER_AO | RenderLayers.LAYER_DEPTH | RenderLayers.CRYPTOMATTE);

                Assert.Equal(2, target.GetLayerCount());
                Assert.Equal(new[] { RenderLayers.LAYER_BEAUTY, RenderLayers.LAYER_AO, RenderLayers.LAYER_DEPTH }, target.Canvases.ToArray());
                Assert.NotSame(target.StellarRenderGraph(0), target.StellarRenderGraph(1));
                // Level n divides 64x36 with integer division: level 2 gives 32x18, and level 5
                // gives 12x7 (64/5 = 12, 36/5 = 7). On both layers, depth is one Float32 channel
                // at every level.
                for (var level = 1; level <= 6; level++)
                {
                    for (var layer = 0; layer < 2; layer++)
                    {
                        var depth = target.StellarSharedBufferAtDownscale(level, RenderLayers.LAYER_DEPTH, layer);
                        Assert.Equal((64 / level, 36 / level, 1, StellarBufferFormat.Float32), (depth.Width, depth.Height, depth.Channels, depth.Format));
                    }
                }

                // Chain lists steps from the sink back to the source, so this is the reverse of
                // the processing order. IMAGE_SOURCE comes first, then denoise, toon, mix, bloom,
                // exposure, tonemap, vignette, gamma and conversion before the sink.
                Assert.Equal(new[]
                {
                    BUFFER_SINK, ConversionStep, GAMMA_CORRECTION, VIGNETTING_STEP, PHOTOGRAPHIC_TONEMAPPING_STEP, EXPOSURE_STEP,
                    ARTISTIC_BLOOM_STEP, MIX_STEP, TOON_STEP, DENOISING_STEP, IMAGE_SOURCE
                }, Chain(target, RenderLayers.LAYER_BEAUTY, 1).Select(step => step.Type).ToArray());
                var ao = Chain(target, RenderLayers.LAYER_AO, 1);
                Assert.Equal(new[] { BUFFER_SINK, ConversionStep, SWIZZLING, DENOISING_STEP, IMAGE_SOURCE }, ao.Select(step => step.Type).ToArray());
                // The AO chain's source is an image source whose technique is AO.
                Assert.Equal(StellarRenderTechnique.AO, ((StellarImageSource)ao.Last()).Technique);
                // Depth is read on layer 0 and has no post-processing: the sink is fed directly by
                // the RENDER_DISTANCE step.
                Assert.Equal(new[] { BUFFER_SINK, RENDER_DISTANCE }, Chain(target, RenderLayers.LAYER_DEPTH, 0).Select(step => step.Type).ToArray());

                // With no supported canvas there is no shared buffer to store from, and no data.
                target.SetMultiCanvases(RenderLayers.CRYPTOMATTE);
                Assert.Equal(IntPtr.Zero, target.GetData(0, 0));
            }
        }

        /// <summary>
        /// Checks which size changes keep the render graph. A plain resize keeps the same graph and
        /// only resizes buffers, while a composited backplate whose aspect differs from the frame
        /// gets a new graph.
        /// </summary>
        [Fact]
        public void ResizingRebuildsOnlyTheBuffersUnlessALetterboxedBackplateIsComposited()
        {
            using (var s = new StellarTestScene("backplate"))
            {
                s.Declare(tx =>
                {
                    s.DeclareCamera(tx);
                    s.DeclareEnvironment(tx);
                });
                var target = (StellarVizRenderTarget)s.Target();
                var graph = target.StellarRenderGraph(0);
                // Halving the size keeps the same graph object; only the shared colour buffer
                // takes the new width.
                target.SetSize(32, 18);
                Assert.Same(graph, target.StellarRenderGraph(0));
                Assert.Equal(32, target.StellarSharedBuffer(RenderLayers.Color, 0).Width);

                s.Declare(tx =>
                {
                    // A 2x2 LDR image takes 16 bytes, four per pixel.
                    tx.DeclareImage(s.N("plate"), new Image { Resolution = new Int2(2, 2), LDRColorData = new byte[16] });
                    tx.DeclareTexture(s.N("plate"), new Texture { Image = s.N("plate") });
                    var change = new Options();
                    change.AssignAttribute("env_backplate", s.N("plate"));
                    // The env_backplate attribute on the options item names the texture declared
                    // just above.
                    tx.ModifyOptions(s.N("options"), change);
                });
                // Assigning PostProcessing while the backplate is set yields a different graph
                // object, checked next.
                target.PostProcessing = new CameraPostprocessingData { Enabled = true };
                var withBackplate = target.StellarRenderGraph(0);
                Assert.NotSame(graph, withBackplate);

                // A square plate in a 16:9 frame is letterboxed: the crop is baked into the graph.
                target.SetSize(64, 36);
                Assert.NotSame(withBackplate, target.StellarRenderGraph(0));
                // Single fails the test if the graph holds no resize step or more than one.
                var resize = target.StellarRenderGraph(0).Steps.OfType<StellarParameterStep>().Single(step => step.Type == ResizeStep);
                // The square plate fills 36x36 of the 64x36 frame, leaving (64 - 36) / 2 = 14
                // pixels on each side. So two of the four resize parameters are 14 and the others
                // 0.
                Assert.Equal(new object[] { 0, 14, 14, 0 }, resize.Parameters);
            }
        }

        /// <summary>
        /// Checks how camera post-processing values are scaled into step fields. Later
        /// PostProcessing assignments must update the same step objects rather than build a new
        /// graph, while leaving bloom off drops the bloom step.
        /// </summary>
        [Fact]
        public void PostProcessingStepsTakeTheScaledParametersAndLiveChangesReachTheSameSteps()
        {
            using (var s = new StellarTestScene("steps"))
            {
                s.Declare(tx =>
                {
                    s.DeclareCamera(tx);
                    s.DeclareEnvironment(tx);
                });
                var target = (StellarVizRenderTarget)s.Target();
                var graph = target.StellarRenderGraph(0);
                // The step objects are kept so that later asserts can show new values land in
                // these same instances.
                var exposure = graph.Steps.OfType<StellarExposureStep>().Single();
                var tonemap = graph.Steps.OfType<StellarPhotographicTonemappingStep>().Single();
                var vignette = graph.Steps.OfType<StellarVignettingStep>().Single();
                var bloom = graph.Steps.OfType<StellarArtisticBloomStep>().Single();

                // Camera: brightness 2, saturation 0.5, vignette 0.4, focal length 0.05, bloom defaults
                // (1, 0.01, 1), scaled as a later assignment scales them.
                Assert.Equal(2f, exposure.Brightness);
                // Saturation 0.5 becomes 0.65, a factor of 1.3; the later saturation of 1 gives
                // 1.3 the same way.
                Assert.Equal(0.65f, tonemap.Saturation, 5);
                // Vignette 0.4 gives power 0.5 and the later 0.8 gives 1, a factor of 1.25. The
                // sensor height is 0.024.
                Assert.Equal((0.5f, 0.05f, 0.024f), (vignette.Power, vignette.FocalLength, vignette.SensorHeight));
                // The bloom defaults are scaled by fixed factors: threshold 1 to 1.22, radius 0.01
                // to 0.0013 and intensity 1 to 0.61.
                Assert.Equal(1.22f, bloom.Threshold, 5);
                Assert.Equal(0.0013f, bloom.Radius, 5);
                Assert.Equal(0.61f, bloom.Intensity, 5);
                Assert.Equal(2.2f, graph.Steps.OfType<StellarGammaCorrectionStep>().Single().Gamma);

                target.PostProcessing = new CameraPostprocessingData
                {
                    Enabled = true, EnableBloomFilter = true, Brightness = 3f, Cm2Factor = 0.5f, Saturation = 1f, Vignette = 0.8f,
                    BloomIntensity = 2f, WhitePoint = new Color3F(1f, 0.5f, 0.5f)
                };
                // Same graph object: the assignment changes step fields in place.
                Assert.Same(graph, target.StellarRenderGraph(0));
                // Brightness 3 times Cm2Factor 0.5 gives 1.5.
                Assert.Equal(1.5f, exposure.Brightness);
                Assert.Equal(1.3f, tonemap.Saturation, 5);
                Assert.Equal(1f, vignette.Power, 5);
                // BloomIntensity 2 times 0.61 gives 1.22; radius and threshold keep their scaled
                // defaults.
                Assert.Equal(1.22f, bloom.Intensity, 5);
                Assert.Equal(0.0013f, bloom.Radius, 5);
                Assert.Equal(1.22f, bloom.Threshold, 5);
                // The white point's saturation is divided by the factor the tonemap saturation gets.
                Assert.Equal(1f, tonemap.WhitePoint.R, 4);
                // With white point (1, 0.5, 0.5), the saturation 0.5 becomes 0.5 / 1.3. Green is
                // then 1 - 0.5 / 1.3, about 0.615, while red stays 1.
                Assert.Equal(1f - 0.5f / 1.3f, tonemap.WhitePoint.G, 4);

                // UpdateGamma changes the value on the existing gamma step, from the initial 2.2
                // to 1.8.
                target.UpdateGamma(1.8f);
                Assert.Equal(1.8f, graph.Steps.OfType<StellarGammaCorrectionStep>().Single().Gamma);

                target.PostProcessing = new CameraPostprocessingData { Enabled = true };
                // Leaving EnableBloomFilter unset removes the artistic bloom step from the graph.
                Assert.Empty(target.StellarRenderGraph(0).Steps.OfType<StellarArtisticBloomStep>());
            }
        }

        /// <summary>
        /// Checks that a mesh declared in a new scene, after the previous scene is disposed, is a
        /// new live object and not the earlier scene's mesh.
        /// </summary>
        [Fact]
        public void TheNextApiGetsItsOwnMeshesWhenTheLastContextIsGone()
        {
            // first carries the mesh from round 0 into round 1; in round 0 it is null, so NotSame
            // passes trivially there.
            StellarVizMesh first = null;
            for (var round = 0; round < 2; round++)
            {
                using (var s = new StellarTestScene("cache"))
                {
                    s.Declare(tx =>
                    {
                        s.DeclareMaterial(tx, "red", new PbrMaterial());
                        s.DeclareMesh(tx, "mesh", "red");
                    });
                    var mesh = s.Scene.Meshes.Get(s.N("mesh"));
                    Assert.NotSame(first, mesh);
                    // Together with NotSame, this shows round 1 gets a live mesh of its own.
                    Assert.False(mesh.Disposed);
                    first = mesh;
                }
            }
        }

        /// <summary>
        /// Checks the camera handle class chosen for each lens setting and that the render config
        /// points at the current handle. It also checks that repeating unchanged camera settings
        /// keeps the same camera object.
        /// </summary>
        [Fact]
        public void CameraTypeFollowsTheLensAndIsRebuiltOnlyWhenItChanges()
        {
            using (var s = new StellarTestScene("cameras"))
            {
                s.Declare(tx => s.DeclareCamera(tx));
                var camera = s.Scene.CurrentCamera(0);
                var lens = (StellarThinLensCamera)camera.CameraHandle;
                Assert.Equal(CameraTypes.Perspective, camera.CameraType);
                // The sensor is 0.024 high and as wide as the 64x36 aspect makes it, about 0.0427;
                // the focal length is 0.05.
                Assert.Equal((0.024f * 64 / 36, 0.024f, 0.05f), (lens.SensorWidth, lens.SensorHeight, lens.FocalLength));
                // Layer 0's render config holds this same lens object.
                Assert.Same(lens, s.Context.StellarRenderConfig(0).Camera);

                var spherical = Camera();
                // Only the lens distortion attribute differs from the first camera, yet it
                // switches both the camera type and the handle class.
                spherical.AssignAttribute("mip_lens_distortion_type", "spherical");
                s.Declare(tx => tx.ModifyCamera(s.N("cam"), spherical));
                var camera360 = s.Scene.CurrentCamera(0);
                Assert.Equal(CameraTypes.SphericalStereoscopic, camera360.CameraType);
                Assert.IsType<StellarLatLonCamera>(camera360.CameraHandle);
                Assert.Same(camera360.CameraHandle, s.Context.StellarRenderConfig(0).Camera);
                // The replaced perspective camera is disposed once the new one takes its place.
                Assert.True(camera.Disposed);
                // The camera's instance (per layer: "<instance>_<layer>") now places the new camera.
                Assert.Same(camera360, s.Scene.Instances.Get(s.N("cam_inst") + "_0").AttachedTransformable);

                // Declaring the same spherical settings again must not build a new camera.
                s.Declare(tx => tx.ModifyCamera(s.N("cam"), spherical));
                Assert.Same(camera360, s.Scene.CurrentCamera(0));

                var ortho = Camera();
                ortho.Orthographic = true;
                // OrthoHeight 2 gives a sensor height of 4, twice the value, and a width of 4 * 64
                // / 36.
                ortho.OrthoHeight = 2;
                s.Declare(tx => tx.ModifyCamera(s.N("cam"), ortho));
                var orthoHandle = (StellarOrthoCamera)s.Scene.CurrentCamera(0).CameraHandle;
                Assert.Equal(CameraTypes.Orthographic, s.Scene.CurrentCamera(0).CameraType);
                Assert.Equal((4f * 64 / 36, 4f), (orthoHandle.SensorWidth, orthoHandle.SensorHeight));

                // In stereo the orthographic camera fills both layers and is kept on the next change.
                s.Context.RenderTechnique = StellarRenderTechnique.DefaultRaytracing;
                s.Declare(tx => tx.UpdateStereo(true));
                var right = s.Scene.CurrentCamera(1);
                // right?.CameraType makes a missing layer 1 camera fail the equality instead of
                // throwing.
                Assert.Equal(CameraTypes.Orthographic, right?.CameraType);
                s.Declare(tx => tx.ModifyCamera(s.N("cam"), ortho));
                // Repeating the same ortho settings keeps the layer 1 camera object.
                Assert.Same(right, s.Scene.CurrentCamera(1));
            }

            // A camera that no instance places leaves stereo without its second layer.
            using (var s = new StellarTestScene("unplaced"))
            {
                s.Context.RenderTechnique = StellarRenderTechnique.DefaultRaytracing;
                s.Declare(tx =>
                {
                    tx.DeclareCamera(s.N("cam"), Camera());
                    // Stereo is turned on in the same transaction that declares the camera, and no
                    // instance is attached to it.
                    tx.UpdateStereo(true);
                });
                var right = s.Scene.CurrentCamera(1);
                s.Declare(tx => tx.UpdateStereo(false));
                // Turning stereo off disposes the layer 1 camera and clears both the scene's
                // camera and the render config for that layer.
                Assert.True(right.Disposed);
                Assert.Null(s.Scene.CurrentCamera(1));
                Assert.Null(s.Context.StellarRenderConfig(1));
            }
        }

        /// <summary>
        /// Checks the adapter item class and emission each light gets from its shape, type and
        /// shader graph. Area shapes stay area lights, an IES profile turns a rectangle into a
        /// point light, a Point type becomes a sphere, and a round Area light becomes directional.
        /// </summary>
        [Fact]
        public void LightsTakeTheirKindFromShapeAndShaderGraphAndTheirEmissionFromArea()
        {
            // Writes a small profile file to the temp folder, so CreateLightProfile gets a real
            // path that the IES light later reports.
            var profile = Path.Combine(Path.GetTempPath(), "stellar-adapter-tests.ies");
            File.WriteAllText(profile, "IESNA:LM-63-2002\nTILT=NONE\n");
            using (var s = new StellarTestScene("lights"))
            {
                s.Declare(tx =>
                {
                    tx.DeclareShaderGraph(s.N("lamp"), Graph(("light_color", new Color3F(1f, 0.5f, 0.25f)), ("intensity", 10f)));
                    tx.DeclareShaderGraph(s.N("spot"), Graph(("intensity", 10f), ("spread", (float)Math.PI)));
                    tx.CreateLightProfile(s.N("profile"), null, profile);
                    tx.DeclareShaderGraph(s.N("ies"), Graph(("intensity", 10f), ("ies_profile", s.N("profile"))));
                    DeclareLight(tx, s, "rect", "lamp", Light.LightShapes.Rectangle, Light.LightTypes.Area, x: 2, y: 0.5);
                    DeclareLight(tx, s, "sphere", "lamp", Light.LightShapes.Sphere, Light.LightTypes.Area, size: 1);
                    DeclareLight(tx, s, "spot", "spot", Light.LightShapes.Sphere, Light.LightTypes.Area, size: 1);
                    DeclareLight(tx, s, "disk", "lamp", Light.LightShapes.Disk, Light.LightTypes.Area, size: 0.5);
                    DeclareLight(tx, s, "ies", "ies", Light.LightShapes.Rectangle, Light.LightTypes.Area);
                    DeclareLight(tx, s, "point", "lamp", Light.LightShapes.Round, Light.LightTypes.Point);
                    DeclareLight(tx, s, "directional", "lamp", Light.LightShapes.Round, Light.LightTypes.Area);
                });
                var lights = s.Scene.Lights;
                // Handle casts through StellarVizItem<StellarAreaLight>, so it serves only the
                // area lights; the IES light is read through StellarVizItem<StellarLight> instead.
                StellarLight Handle(string name) => ((StellarVizItem<StellarAreaLight>)lights.Get(s.N(name))).Handle;

                Assert.IsType<StellarVizAreaLightRectangle>(lights.Get(s.N("rect")));
                Assert.Equal(10f, Handle("rect").Emission.Intensity, 4);
                Assert.Equal(new Color3F(1f, 0.5f, 0.25f), Handle("rect").Spectrum.ToColor3F());
                Assert.IsType<StellarVizAreaLightSphere>(lights.Get(s.N("sphere")));
                // The sphere with size 1 expects 10 * pi * pi, about 98.7.
                Assert.Equal(10f * Math.PI * Math.PI, Handle("sphere").Emission.Intensity, 3);
                // spread pi: inner pi, outer pi/2, which covers half the sphere.
                var spot = (StellarAreaLight)Handle("spot");
                Assert.IsType<StellarVizAreaLightSpot>(lights.Get(s.N("spot")));
                Assert.Equal(Math.PI, spot.InnerAngle, 4);
                Assert.Equal(Math.PI / 2, spot.OuterAngle, 4);
                // The spot's graph intensity of 10 is expected as 2.
                Assert.Equal(2f, spot.Emission.Intensity, 4);
                Assert.IsType<StellarVizAreaLightDisk>(lights.Get(s.N("disk")));
                // The disk of size 0.5 expects 10 * pi * 0.5 * 0.5, about 7.85.
                Assert.Equal(10f * Math.PI * 0.25, Handle("disk").Emission.Intensity, 3);

                var ies = ((StellarVizItem<StellarLight>)lights.Get(s.N("ies"))).Handle;
                Assert.IsType<StellarVizPointLight>(lights.Get(s.N("ies")));
                // The profile path on the handle is the temp file written above, and the emission
                // unit is Point.
                Assert.Equal((StellarLightKind.Point, profile, StellarLightUnit.Point), (ies.Kind, ies.IesProfile, ies.Emission.Unit));
                Assert.IsType<StellarVizAreaLightSphere>(lights.Get(s.N("point")));
                var directional = (StellarVizDirectionalLight)lights.Get(s.N("directional"));
                // The directional spectrum is the graph colour times its intensity: (1, 0.5, 0.25)
                // * 10 = (10, 5, 2.5).
                Assert.Equal(new Color3F(10f, 5f, 2.5f), directional.Handle.Spectrum.ToColor3F());
            }
        }

        /// <summary>
        /// Checks how user materials map to PBR fields and how a declare-time graph value overrides
        /// a DS PBR parameter. It also checks how a texture bound through a lookup shader carries
        /// wrap modes, colour scale and tiling.
        /// </summary>
        [Fact]
        public void UserMaterialsConvertToThePbrFieldsAndTexturesBindWithTheirLookup()
        {
            using (var s = new StellarTestScene("materials"))
            {
                // Built on the parser's default definition; of the four parameters added below,
                // the one named unknown is expected to be dropped.
                var dsPbr = new DsPbrMaterial
                {
                    MaterialSubType = DsPbrMaterialDefinitionParser.DefaultMaterialId,
                    MaterialDefinitionInfo = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo(DsPbrMaterialDefinitionParser.DefaultMaterialId)
                };
                dsPbr.MaterialParameterItemList.Add(new MaterialParameterItem { ParameterName = "albedo", ParameterValue = new Color3F(0.2f, 0.3f, 0.4f) });
                dsPbr.MaterialParameterItemList.Add(new MaterialParameterItem { ParameterName = "ior", ParameterValue = 1.3f });
                dsPbr.MaterialParameterItemList.Add(new MaterialParameterItem { ParameterName = "roughness", ParameterValue = 0.7f });
                dsPbr.MaterialParameterItemList.Add(new MaterialParameterItem { ParameterName = "unknown", ParameterValue = 1f });
                s.Declare(tx =>
                {
                    s.DeclareMaterial(tx, "metal", new MetalMaterial { ReflectionColor = new Color3F(0.9f, 0.8f, 0.7f), Roughness = 0.25f });
                    // The trailing tuple passes a cutoutOpacity graph value along with the glass
                    // material.
                    s.DeclareMaterial(tx, "glass", new GlassMaterial { Roughness = 0.1f, IndexOfRefraction = 1.4f, TwoSidedRendering = true }, ("cutoutOpacity", 0.5f));
                    // The roughness 0.2 given here competes with the 0.7 in the parameter list;
                    // the assert below expects 0.2.
                    s.DeclareMaterial(tx, "dspbr", dsPbr, ("roughness", 0.2f));

                    // A single pixel of four LDR bytes.
                    tx.DeclareImage(s.N("wood"), new Image { Resolution = new Int2(1, 1), LDRColorData = new byte[] { 200, 100, 50, 255 } });
                    tx.DeclareTexture(s.N("wood"), new Texture { Image = s.N("wood") });
                    tx.DeclareShaderGraph(s.N("textured"), Graph(("albedo", new Color3F(1f))));
                    var lookup = new Function();
                    lookup.AssignAttribute("wrap_u", 2);
                    lookup.AssignAttribute("wrap_v", 0);
                    lookup.AssignAttribute("color_scale", new Color3F(0.5f));
                    tx.DeclareShader(s.N("node"), new Function());
                    tx.DeclareShader(s.N("lookup"), lookup);
                    // Connections run lookup's out into node's s input, then node's out into the
                    // textured graph's albedo, so the lookup settings reach the albedo texture.
                    tx.CreateShaderConnection(s.N("node"), s.N("textured"), "albedo", "out");
                    tx.CreateShaderConnection(s.N("lookup"), s.N("node"), "s", "out");
                    // TileS 2, TileT 3 and ShiftT 0.5 become the UV matrix rows checked at the
                    // end.
                    tx.DeclareMaterial(s.N("textured"), new Material
                    {
                        UserMaterial = new PbrMaterial(),
                        Textures = new Dictionary<TextureChannel, TextureData>
                        {
                            { TextureChannel.DiffuseMap, new TextureData { Texture = s.N("wood"), Operations = new TextureOperations { EnableTexturing = true, TileS = 2, TileT = 3, ShiftT = 0.5f } } }
                        }
                    });
                });
                StellarMaterial Handle(string name) => s.Scene.Materials.Get(s.N(name)).Handle;
                // Value casts a field to StellarFloatParam; a field stored as another type makes
                // the cast throw, which is why ior is read from Params directly.
                float Value(string name, string field) => ((StellarFloatParam)Handle(name).Params[field]).Value;

                // Metal: the reflection colour as albedo, fully metallic, roughness doubled.
                Assert.Equal(new Float3(0.9f, 0.8f, 0.7f), ((StellarSpectrumParam)Handle("metal").Params["albedo"]).Value);
                Assert.Equal((1f, 0.5f, 0f), (Value("metal", "metallic"), Value("metal", "roughness"), Value("metal", "transparency")));
                // Two-sided glass is a volume; the cutout scales its transparency.
                Assert.Equal((0.5f, 1f, false, 1.4f), (Value("glass", "transparency"), Value("glass", "specular"), Handle("glass").Params["thinWalled"], Handle("glass").Params["ior"]));
                // DS PBR: the graph entry wins over the parameter; uniform values stay plain; unknown ones are dropped.
                Assert.Equal(new Float3(0.2f, 0.3f, 0.4f), ((StellarSpectrumParam)Handle("dspbr").Params["albedo"]).Value);
                // ior is compared as the boxed float 1.3 because it is stored as a plain value,
                // not a StellarFloatParam.
                Assert.Equal((0.2f, (object)1.3f), (Value("dspbr", "roughness"), Handle("dspbr").Params["ior"]));
                Assert.False(Handle("dspbr").HasField("unknown"));
                // Modifying the attributes afterwards sets metallic to 0.9 on the material read
                // back next.
                s.Declare(tx => tx.ModifyAttributes(s.N("dspbr"), Graph(("metallic", 0.9f))));
                Assert.Equal(0.9f, Value("dspbr", "metallic"));

                var albedo = (StellarSpectrumParam)Handle("textured").Params["albedo"];
                // The albedo parameter refers to the very texture handle held in the static
                // StellarVizContext.Textures.
                Assert.Same(StellarVizContext.Textures.Get(s.N("wood")).Handle, albedo.TextureRef.Texture);
                // The lookup's wrap_u 2 and wrap_v 0 are expected as WrapU 3 and WrapV 0.
                Assert.Equal((3, 0), (albedo.TextureRef.WrapU, albedo.TextureRef.WrapV));
                var field = Handle("textured").TextureFields["albedo"];
                Assert.Equal(new Float3(0.5f, 0.5f, 0.5f), field.ColorScale);
                // TileS 2 and TileT 3 fill the diagonal and ShiftT 0.5 the Y row's last entry,
                // giving rows (2, 0, 0), (0, 3, 0.5) and (0, 0, 1).
                Assert.Equal((new Float3(2f, 0f, 0f), new Float3(0f, 3f, 0.5f), (Float3?)new Float3(0f, 0f, 1f)), (field.UVMatrix.Value.X, field.UVMatrix.Value.Y, field.UVMatrix.Value.Z));
            }
        }

        /// <summary>
        /// Checks that two materials, declared in separate transactions from entries of the same
        /// ::duo:: module, each get their own graph. Without that, the second would take the first
        /// entry's values.
        /// </summary>
        [Fact]
        public void EachEntryOfAModuleGetsItsOwnGraphOnFirstUse()
        {
            using (var s = new StellarTestScene("duo"))
            {
                s.Declare(tx =>
                {
                    tx.DeclareShaderGraph(s.N("first"), new ShaderGraph { ShaderGraphDecl = "::duo::first_mat" });
                    tx.DeclareMaterial(s.N("first"), new Material());
                });
                s.Declare(tx =>
                {
                    tx.DeclareShaderGraph(s.N("second"), new ShaderGraph { ShaderGraphDecl = "::duo::second_mat" });
                    tx.DeclareMaterial(s.N("second"), new Material());
                });

                // Each material carries its own entry's roughness: 0.2 for first_mat and 0.7 for
                // second_mat.
                Assert.Equal(0.2f, s.Scene.Materials.Get(s.N("first")).Handle.Params["roughness"]);
                Assert.Equal(0.7f, s.Scene.Materials.Get(s.N("second")).Handle.Params["roughness"]);
            }
        }

        /// <summary>
        /// The steps from a canvas's sink back to its source, following each step's first input.
        /// </summary>
        private static List<StellarStep> Chain(StellarVizRenderTarget target, RenderLayers canvas, int layer)
        {
            // The canvas's shared buffer identifies the sink: the step whose output binding is
            // that buffer.
            var buffer = target.StellarSharedBuffer(canvas, layer);
            // Single throws, failing the test, when no step or several steps write to this buffer.
            var step = (StellarStep)target.StellarBufferBindings(layer).Outputs.Single(output => output.Value == buffer).Key;
            var chain = new List<StellarStep>();
            // Each step's first input is its predecessor; a source step has no inputs, so
            // FirstOrDefault returns null and the walk stops.
            for (; step != null; step = step.Inputs.FirstOrDefault())
            {
                chain.Add(step);
            }

            return chain;
        }

        /// <summary>
        /// Builds a Light with the given shape, type, size and x/y extent and binds it to a shader
        /// graph through its material attribute. The optional sizes default to 0, as used for the
        /// IES, point and directional lights.
        /// </summary>
        private static void DeclareLight(ITransactionApi tx, StellarTestScene s, string name, string graph, Light.LightShapes shape,
            Light.LightTypes type, double x = 0, double y = 0, double size = 0)
        {
            var light = new Light { LightShape = shape, LightType = type, x = x, y = y, AreaSize = size };
            light.AssignAttribute("material", s.N(graph));
            tx.DeclareLight(s.N(name), light);
        }
    }
}
