/*
 * Renders 128×128 preview images of light data models that carry an IES profile, using a small
 * raytraced scene that is kept between calls. The first RenderThumbnail call stores the light
 * model and then builds the scene once in ConstructScene. That scene holds a plane at the origin,
 * a camera 2.5 units up +Z looking at it, and a matte spherical MDL light that reads its profile
 * file from the asset store. It also declares the groups, render options, a renderer and a render
 * target. After that, each call opens a new transaction that rebinds the plane's material and
 * redeclares the light for the current model, and then the base class renders the image. A lock
 * serialises the calls because the scene, the stored light model and the base-class renderer state
 * are shared, and ShutdownScene clears the built flag so the next call constructs everything
 * again.
 */
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace Daldarix.Raytrace.Drawing.Viewer.Thumbnail
{
    /// <summary>
    /// Names such as SceneName, ObjectName and CameraInstanceName come from the base class, as do
    /// the SceneRenderer, RenderTarget and MaterialUpdater members; this class adds only the
    /// light-specific parts.
    /// </summary>
    public class IesProfileThumbnailRenderer : ThumbnailRendererBase
    {
        private readonly IContext context;

        /// <summary>
        /// Edge length in pixels of the square thumbnail. It is used for both the camera resolution
        /// and the render target size, so the two stay equal.
        /// </summary>
        private const int THUMBNAIL_RESOLUTION = 128;
        private readonly IAssetAccessor assetAccessor;

        /// <summary>
        /// Set to true once ConstructScene has run and read only under _lock. ShutdownScene clears
        /// it so the scene is rebuilt on the next render.
        /// </summary>
        private bool lightSceneCreated;

        /// <summary>
        /// The namer makes these scene element names unique once per renderer. ConstructScene and
        /// CreateLightForThumbnail both use these same names for the light, its shader graph,
        /// instance and IES profile.
        /// </summary>
        private string lightShaderName;
        private string lightLightName;
        private string lightInstanceName;
        private string lightProfileName;

        /// <summary>
        /// The light being rendered. It is set at the start of each RenderThumbnail call and read
        /// by ConstructScene and CreateLightForThumbnail for its intensity and asset GUID, so
        /// neither may run before it is set.
        /// </summary>
        private ILightDataModel lightDataModel;

        /// <summary>
        /// Serialises RenderThumbnail calls, which all write lightDataModel and the shared scene.
        /// </summary>
        private readonly object _lock = new object();

        public IesProfileThumbnailRenderer(IRendererApiProvider rendererApiProvider, ICurrentViewportContextProvider currentViewportContextProvider,
            IUniqueNamer uniqueNamer, IContext context, IAssetAccessor assetAccessor)
            : base(rendererApiProvider, currentViewportContextProvider, uniqueNamer)
        {
            this.context = context;
            this.assetAccessor = assetAccessor;

            lightShaderName = uniqueNamer.MakeUnique("lightthumbnail_shader");
            lightLightName = uniqueNamer.MakeUnique("lightthumbnail_light");
            lightInstanceName = uniqueNamer.MakeUnique("lightthumbnail_lightinstance");
            lightProfileName = uniqueNamer.MakeUnique("lightthumbnail_lightprofile");
        }

        /// <summary>
        /// Returns null when the model is not a light or the renderer API is not yet initialized.
        /// Otherwise it updates the scene for this light and returns the image produced by the base
        /// class's DoRenderThumbnail.
        /// </summary>
        public override BitmapSource RenderThumbnail(IBaseDataModel dataModel, bool allowMapperCreation)
        {
            if (!(dataModel is ILightDataModel))
            {
                return null;
            }

            if (!RendererApiProvider.IsInitialized)
            {
                return null;
            }

            IRendererApi rendererApi = RendererApiProvider.RendererApi;

            // Everything from storing the model to rendering stays inside the lock. This keeps a
            // concurrent call from swapping lightDataModel or the light between the scene update
            // and the render.
            lock (_lock)
            {
                lightDataModel = (ILightDataModel)dataModel;

                // Scene construction waits for the first render because ConstructScene needs a
                // light model for its profile path and intensity.
                if (!lightSceneCreated)
                {
                    lightSceneCreated = true;
                    ConstructScene();
                }

                // Each call opens its own transaction on the existing scene to apply the changes
                // for this light.
                using (ITransactionApi trans = rendererApi.CreateTransaction(SceneName))
                {
                    // Fetches the material map updater from the context on every call and stores
                    // it in the base-class member. Its MaterialName is then bound to the plane as
                    // its material.
                    MaterialUpdater = context.Get<IMaterialMapUpdater>();
                    MaterialUpdater.Initialize(null, null, false, trans, true, false, null);
                    MaterialUpdater.Update();

                    // Re-attaches the plane mesh with a material reference, modifying the instance
                    // that ConstructScene declared under the same name.
                    Instance mainPartInstance = new Instance
                    {
                        Attached = ObjectName
                    };
                    mainPartInstance.AssignAttribute("material", new Ref { Reference = MaterialUpdater.MaterialName });
                    trans.ModifyInstance(ObjectInstanceName, mainPartInstance);

                    // Redeclares the light, its shader graph and its IES profile for the current
                    // model under the fixed names.
                    CreateLightForThumbnail(trans);

                    // Sets the scene again with the same camera instance, options and root group
                    // as in ConstructScene.
                    Scene scene = new Scene
                    {
                        CameraInstance = CameraInstanceName,
                        Options = OptionsName,
                        RootGroup = RootGroupName
                    };
                    trans.ModifyScene(SceneName, scene);
                }

                // Rendering happens after the transaction block has closed but still inside the
                // lock.
                return DoRenderThumbnail();
            }
        }

        public override void ConstructScene()
        {
            // The camera sits 2.5 units along +Z, looks at the origin with Y up, and so faces the
            // plane, whose normal is +Z.
            Matrix34 cameraMatrix = Matrix34.LookAt(new Float3(0, 0, 2.5f), new Float3(0, 0, 0), Float3.YAxis);

            // Procedural plane through the origin with normal +Z. Its faces, vertices, normals and
            // first UV set are copied into the renderer's triangle mesh below.
            ProceduralMeshHandle generator = new ProceduralMeshHandle(ProceduralMeshType.Plane, new ProceduralPlaneData(Daldarix.Common.Base.GeometryMath.Plane.FromNormalAndPoint(Float3.ZAxis, Float3.Origin), new Float2(-1, 1), 1));
            IMesh mesh = ProceduralMeshCreator.GenerateProcedural(ProceduralMeshType.Plane, generator.ProceduralMeshData);

            IRendererApi rendererApi = RendererApiProvider.RendererApi;
            // Falls back to the fast method when the active configuration cannot render
            // accurately. The same choice decides denoiser support and the renderer created at the
            // end.
            RenderingMethodEnum renderModeSupported = rendererApi.SupportsAccurateRenderModeWithActiveConfiguration() ? RenderingMethodEnum.Accurate : RenderingMethodEnum.Fast;
            bool denoiserSupported = SupportsDenoiser(renderModeSupported);

            using (ITransactionApi trans = rendererApi.CreateTransaction(SceneName))
            {
                TriangleMesh meshData = new TriangleMesh();
                meshData.Faces = mesh.Faces;
                meshData.Vertices = mesh.Vertices;
                meshData.Normals = mesh.Normals;
                meshData.UVs = mesh.TextureCoordinates[0].Tex2;

                trans.DeclareTriangleMesh(ObjectName, meshData);

                Instance meshInstance = new Instance();
                meshInstance.Attached = ObjectName;
                trans.DeclareInstance(ObjectInstanceName, meshInstance);

                InstanceTransform meshInstanceTransform = new InstanceTransform();
                meshInstanceTransform.Transform = Matrix34.Identity;
                trans.SetInstanceTransform(ObjectInstanceName, meshInstanceTransform);

                // Square camera whose resolution on both axes is THUMBNAIL_RESOLUTION. Backplate
                // effects are turned off and the photographic tonemapping attributes are set
                // explicitly on the camera.
                Camera camera = new Camera();
                camera.BackplateLensEffectsEnabled = false;
                camera.BackplateTonemappingEnabled = false;
                camera.Aperture = 0.024f;
                camera.Aspect = 1.0f;
                camera.FocalLength = 0.035f;
                camera.Orthographic = false;
                camera.ResolutionX = THUMBNAIL_RESOLUTION;
                camera.ResolutionY = THUMBNAIL_RESOLUTION;
                camera.AssignAttribute("mip_whitepoint", Color3F.White);
                camera.AssignAttribute("mip_vignetting", 0f);
                camera.AssignAttribute("mip_crush_blacks", 0f);
                camera.AssignAttribute("mip_burn_highlights", 1f);
                camera.AssignAttribute("mip_saturation", 1f);
                camera.AssignAttribute("mip_gamma", 2.2f);
                camera.AssignAttribute("mip_cm2_factor", 1f);
                camera.AssignAttribute("mip_film_iso", 100f);
                camera.AssignAttribute("mip_camera_shutter", 1f);
                camera.AssignAttribute("mip_f_number", 1f);
                camera.AssignAttribute("tm_tonemapper", "mia_exposure_photographic");
                camera.AssignAttribute("iray_internal_tonemapper", true);
                trans.DeclareCamera(CameraName, camera);

                Instance cameraInstance = new Instance();
                cameraInstance.Attached = CameraName;
                trans.DeclareInstance(CameraInstanceName, cameraInstance);

                InstanceTransform cameraInstanceTransform = new InstanceTransform();
                cameraInstanceTransform.Transform = cameraMatrix;
                trans.SetInstanceTransform(CameraInstanceName, cameraInstanceTransform);

                // Expects assetAccessor to be a ProjectAssetAccessor. The IES file is looked up in
                // the asset store folder as the light asset's GUID followed by .ies.
                string assetStorePath = (assetAccessor as ProjectAssetAccessor).GetAssetStorePath();
                string filename = lightDataModel.AssetHandle.Guid.ToString() + ".ies";
                string path = Path.Combine(assetStorePath, filename);

                // Light
                Light lightModel = new Light();
                ShaderGraph lightmaterial = new ShaderGraph();

                // The emitter is hidden and marked matte, so the image shows the profile's light
                // pattern on the plane rather than the sphere.
                lightModel.AssignAttribute("visible", false);
                lightModel.AssignAttribute("matte", true);

                // Splits the intensity into a normalised color and a scalar. For (200, 100, 50)
                // the multiplier is 200, the color becomes (1, 0.5, 0.25), and the intensity
                // attribute is 200 × 0.005 = 1. The 0.001 floor stops a zero intensity from
                // dividing by zero, and such a light gets color (0, 0, 0).
                Color3F intensity = lightDataModel.GetOverallLightIntensity();
                float multiplier = Math.Max(intensity.Max(), 0.001f);
                Color3F finalColor = intensity * (1.0f / multiplier);

                // correct for subsequent manual tonemapping
                float manualBrightnessCorrection = 0.005f;

                lightmaterial.ShaderGraphDecl = "mdl::lights::Light_ies";
                lightmaterial.DeclSourceFile = "${shader}/lights.mdl";
                // The shader's ies_profile parameter points at the profile that CreateLightProfile
                // declares under lightProfileName.
                lightmaterial.AssignAttribute("ies_profile", new Ref { Reference = lightProfileName });
                lightModel.LightShape = Light.LightShapes.Sphere;
                lightModel.LightType = Light.LightTypes.Mdl;
                lightmaterial.AssignAttribute("light_color", finalColor);
                lightmaterial.AssignAttribute("intensity", multiplier * manualBrightnessCorrection);

                // Loads the profile from the .ies path and ties it to the shader graph name. This
                // comes before the shader graph and light that reference it are declared.
                trans.CreateLightProfile(lightProfileName, lightShaderName, path);
                trans.DeclareShaderGraph(lightShaderName, lightmaterial);
                lightModel.AssignAttribute("material", new Ref { Reference = lightShaderName });
                trans.DeclareLight(lightLightName, lightModel);

                Instance lightInstance = new Instance();
                lightInstance.Attached = lightLightName;
                trans.DeclareInstance(lightInstanceName, lightInstance);

                // Places the light at y = -0.75, 0.1 above the plane, aimed along -Y.
                InstanceTransform lightInstanceTransform = new InstanceTransform();
                // sphere height is 0.05 centered at 0, so it will definitely intersect the ground plane if its center is not equal to the z-offset of the ground plane
                Matrix34 mainMatrix = Matrix34.LookAt(new Float3(0, -0.75f, 0.1f), new Float3(0, -1, 0.1f), Float3.YAxis);
                lightInstanceTransform.Transform = mainMatrix;
                trans.SetInstanceTransform(lightInstanceName, lightInstanceTransform);

                // Only the plane instance goes in the inner group. The root group holds that
                // group, the camera instance and the light instance.
                Group group = new Group();
                group.Attached.Add(ObjectInstanceName);
                trans.DeclareGroup(GroupName, group);

                Group rootGroup = new Group();
                rootGroup.Attached.Add(GroupName);
                rootGroup.Attached.Add(CameraInstanceName);
                rootGroup.Attached.Add(lightInstanceName);
                rootGroup.AssignAttribute("visible", true);
                trans.DeclareGroup(RootGroupName, rootGroup);

                // A small environment resolution and capped progressive sampling bound each
                // thumbnail render to at most ThumbnailRenderPasses samples or a max time of 2.
                Options options = new Options();
                options.AssignAttribute("iray_environment_resolution_x", 64);
                options.AssignAttribute("iray_environment_resolution_y", 32);

                options.AssignAttribute("progressive_rendering_max_samples", RendererApiProvider.RendererApi.Details.ThumbnailRenderPasses);
                options.AssignAttribute("progressive_rendering_max_time", 2);
                if (denoiserSupported)
                {
                    options.AssignAttribute("post_denoiser_enabled", RendererApiProvider.RendererApi.Details.ThumbnailsUseDenoiser);
                    // Denoising starts at a fifth of the pass count, with a minimum of 1. For
                    // example, 100 passes start at 20 and 3 passes start at 1.
                    options.AssignAttribute("post_denoiser_start_iteration", Math.Max(1, RendererApiProvider.RendererApi.Details.ThumbnailRenderPasses / 5));
                }

                options.AssignAttribute("filter", 2);
                options.AssignAttribute("radius", 1.5f);

                options.AssignAttribute("matte_area_lights_visible", true);

                options.AssignAttribute("force_builtin_bump_linear_gamma", true);

                trans.DeclareOptions(OptionsName, options);

                Scene scene = new Scene();
                scene.CameraInstance = CameraInstanceName;
                scene.Options = OptionsName;
                scene.RootGroup = RootGroupName;
                trans.DeclareScene(SceneName, scene);

                // Commits all declarations before the renderer and render target are created for
                // the scene.
                trans.Commit();
            }

            // The renderer and render target are stored in base-class members that
            // DoRenderThumbnail uses, and the target is sized to THUMBNAIL_RESOLUTION.
            SceneRenderer = rendererApi.CreateRenderer(SceneName, renderModeSupported, true, SceneName);

            RenderTarget = rendererApi.CreateRenderTarget(RenderTargetOptions.Default, SceneName);
            // The target denoises only when the chosen render method supports it and the API's
            // thumbnail setting asks for it.
            RenderTarget.DenoiserEnabled = denoiserSupported && RendererApiProvider.RendererApi.Details.ThumbnailsUseDenoiser;
            RenderTarget.SetSize(THUMBNAIL_RESOLUTION, THUMBNAIL_RESOLUTION);
        }

        /// <summary>
        /// Rebuilds the light for the current lightDataModel inside the caller's transaction, using
        /// the same file path, color split, shader and placement as ConstructScene. Unlike
        /// ConstructScene, it modifies the existing light instance instead of declaring it, so the
        /// scene must already be constructed.
        /// </summary>
        private void CreateLightForThumbnail(ITransactionApi trans)
        {
            string assetStorePath = (assetAccessor as ProjectAssetAccessor).GetAssetStorePath();
            string filename = lightDataModel.AssetHandle.Guid.ToString() + ".ies";
            string path = Path.Combine(assetStorePath, filename);

            Light lightModel = new Light();
            ShaderGraph lightmaterial = new ShaderGraph();

            lightModel.AssignAttribute("visible", false);
            lightModel.AssignAttribute("matte", true);

            Color3F intensity = lightDataModel.GetOverallLightIntensity();
            float multiplier = Math.Max(intensity.Max(), 0.001f);
            Color3F finalColor = intensity * (1.0f / multiplier);

            // correct for subsequent manual tonemapping
            float manualBrightnessCorrection = 0.005f;

            lightmaterial.ShaderGraphDecl = "mdl::lights::Light_ies";
            lightmaterial.DeclSourceFile = "${shader}/lights.mdl";
            lightmaterial.AssignAttribute("ies_profile", new Ref { Reference = lightProfileName });

            lightModel.LightShape = Light.LightShapes.Sphere;
            lightModel.LightType = Light.LightTypes.Mdl;

            lightmaterial.AssignAttribute("light_color", finalColor);
            lightmaterial.AssignAttribute("intensity", multiplier * manualBrightnessCorrection);

            trans.CreateLightProfile(lightProfileName, lightShaderName, path);
            trans.DeclareShaderGraph(lightShaderName, lightmaterial);
            lightModel.AssignAttribute("material", new Ref { Reference = lightShaderName });
            trans.DeclareLight(lightLightName, lightModel);

            Instance lightInstance = new Instance();
            lightInstance.Attached = lightLightName;
            trans.ModifyInstance(lightInstanceName, lightInstance);

            InstanceTransform lightInstanceTransform = new InstanceTransform();
            // sphere height is 0.05 centered at 0, so it will definitely intersect the ground plane if its center is not equal to the z-offset of the ground plane
            Matrix34 mainMatrix = Matrix34.LookAt(new Float3(0, -0.75f, 0.1f), new Float3(0, -1, 0.1f), Float3.YAxis);
            lightInstanceTransform.Transform = mainMatrix;
            trans.SetInstanceTransform(lightInstanceName, lightInstanceTransform);
        }

        /// <summary>
        /// Clears the construction flag after the base teardown, so the next RenderThumbnail call
        /// runs ConstructScene again.
        /// </summary>
        protected override void ShutdownScene()
        {
            base.ShutdownScene();
            lightSceneCreated = false;
        }
    }
}
