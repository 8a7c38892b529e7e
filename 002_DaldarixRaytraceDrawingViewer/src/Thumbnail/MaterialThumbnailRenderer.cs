/*
 * Renders preview thumbnails of inventory materials by applying each material to a procedural
 * sphere in a small raytrace scene of its own. The scene (sphere mesh, camera, groups, options) is
 * built lazily on the first render, and ShutdownScene clears the flags so the next render builds
 * it again. Each render holds a lock and runs a transaction on the WPF dispatcher. That
 * transaction rebinds the sphere instance's material, sets up environment lighting for the active
 * renderer and re-points the scene, then DoRenderThumbnail does the rendering. The scene, object,
 * camera and options names come from the base class and are shared by construction and the
 * per-render updates.
 */
namespace Daldarix.Raytrace.Drawing.Viewer.Thumbnail
{
    using System;
    using System.IO;
    using System.Reflection;
    using Daldarix.Common.Base;
    using Daldarix.Common.Base.Maths;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.Model;
    using Daldarix.Common.Graphics.Geometry;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.Interfaces.Draw;
    using Daldarix.Common.Interfaces.Image;
    using Daldarix.Common.Interfaces.Raytrace;
    using Daldarix.Common.Interfaces.Raytrace.Data;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.Exchange.Imaging.Types;
    using Daldarix.ObjectPanarchy.Panarchy;
    using Daldarix.Raytrace.RendererApi.Mapper;
    using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
    using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
    using Daldarix.UDrive.Drawing.Manage;

    public class MaterialThumbnailRenderer : ThumbnailRendererBase
    {
        /// <summary>
        /// Used for the camera's ResolutionX and ResolutionY and for both sides of the render
        /// target, so thumbnails are square.
        /// </summary>
        private const int THUMBNAIL_RESOLUTION = 128;

        /// <summary>
        /// Serializes whole renders so scene construction and one material's edits to the shared
        /// scene cannot interleave with another render.
        /// </summary>
        private readonly object _lock = new object();

        private readonly Daldarix.Common.Interfaces.Image.IImageManager imageManager;

        private readonly Daldarix.ObjectPanarchy.Panarchy.IContext context;

        /// <summary>
        /// Set to true just before ConstructScene runs; reset only by ShutdownScene.
        /// </summary>
        private bool materialSceneCreated;

        /// <summary>
        /// Tracks whether the physical sky shader has already been declared in the current scene.
        /// The first use must Declare it and later uses Modify it.
        /// </summary>
        private bool physicalSkyShaderCreated;

        /// <summary>
        /// Together with the texture and shader below, this is filled on first use from an embedded
        /// resource and reused by later renders that have no environment mapper.
        /// </summary>
        private Common.Interfaces.Raytrace.Data.Image defaultEnvironmentImage;

        private Common.Interfaces.Raytrace.Data.Texture defaultEnvironmentTexture;

        private Common.Interfaces.Raytrace.Data.Function defaultEnvironmentShader;

        public MaterialThumbnailRenderer(IRendererApiProvider rendererApiProvider,
            ICurrentViewportContextProvider currentViewportContextProvider, IUniqueNamer uniqueNamer,
            IContext context, IImageManager imageManager)
            : base(rendererApiProvider, currentViewportContextProvider, uniqueNamer)
        {
            this.context = context;
            this.imageManager = imageManager;
        }

        public override System.Windows.Media.Imaging.BitmapSource RenderThumbnail(IBaseDataModel dataModel,
            bool allowMapperCreation)
        {
            // Non-material models and an uninitialized renderer both yield null, meaning no
            // thumbnail.
            if (!(dataModel is IInventoryMaterialDataModel))
            {
                return null;
            }

            if (!this.RendererApiProvider.IsInitialized)
            {
                return null;
            }
            
            var raytracer = this.RendererApiProvider.RendererApi;

            lock (this._lock)
            {
                // The scene is built on demand under the lock, so concurrent first calls construct
                // it once.
                if (!this.materialSceneCreated)
                {
                    this.materialSceneCreated = true;
                    this.ConstructScene();
                }

                // Dispatcher.Invoke is synchronous, so every scene change below is finished before
                // DoRenderThumbnail runs further down.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    using (var raytraceTransaction = raytracer.CreateTransaction(SceneName))
                    {
                        // A fresh updater is taken from the context on every render and
                        // initialized against this transaction; its MaterialName is the name the
                        // sphere instance refers to next.
                        this.MaterialUpdater = this.context.Get<IMaterialMapUpdater>();
                        this.MaterialUpdater.Initialize((IInventoryMaterialDataModel) dataModel, null, false,
                            raytraceTransaction, false, false, null);
                        // Replacing the instance keeps it attached to the sphere mesh and adds a
                        // "material" reference to the newly mapped material.
                        var objectInstance = new Instance {Attached = ObjectName};
                        objectInstance.AssignAttribute("material",
                            new Ref {Reference = this.MaterialUpdater.MaterialName});
                        raytraceTransaction.ModifyInstance(ObjectInstanceName, objectInstance);

                        // May be null when no environment is active; each renderer branch below
                        // handles that case differently.
                        var environmentMapper = this.FindCurrentEnvironmentMapper();
                        // ProRender and Stellar take their environment through options attributes;
                        // the other renderer branch uses an environment function, with a built-in
                        // fallback.
                        if (this.RendererApiProvider.EnableProRender || this.RendererApiProvider.EnableStellar)
                        {
                            var options = new Options();
                            if (environmentMapper != null)
                            {
                                var concreteEnvironmentMapper =
                                    environmentMapper as EnvironmentMapper;
                                // The physical sky path is taken only when the mapper is the
                                // concrete EnvironmentMapper, its active shader is the physical
                                // sky, and the renderer does not generate sun and sky
                                // procedurally.
                                if (concreteEnvironmentMapper != null &&
                                    concreteEnvironmentMapper.ActiveEnvironmentShader ==
                                    concreteEnvironmentMapper.PhysicalSkyShader &&
                                    !RendererApiProvider.RendererApi.Details.GenerateSunSkyProcedural)
                                {
                                    var physicalSkyShader =
                                        concreteEnvironmentMapper.CreatePhysicalSkyShader(
                                            raytraceTransaction);
                                    // Declaring a name twice in the same scene is avoided by
                                    // switching to Modify after the first declaration.
                                    if (this.physicalSkyShaderCreated)
                                    {
                                        raytraceTransaction.ModifyShader(
                                            concreteEnvironmentMapper.PhysicalSkyShader,
                                            physicalSkyShader);
                                    }
                                    else
                                    {
                                        raytraceTransaction.DeclareShader(
                                            concreteEnvironmentMapper.PhysicalSkyShader,
                                            physicalSkyShader);
                                    }

                                    this.physicalSkyShaderCreated = true;
                                }
                                else
                                {
                                    // Otherwise the mapper's HDRI image is used, turned by -90
                                    // degrees (about -1.5708 radians after conversion).
                                    var textureMapper = environmentMapper.TextureMapper;
                                    if (textureMapper != null)
                                    {
                                        options.AssignAttribute("env_hdri",
                                            new Ref {Reference = textureMapper.ImageName});
                                        options.AssignAttribute("env_changed", true);
                                        options.AssignAttribute("env_rotation",
                                            MathHelpers.DegreesToRadians(-90.0f));
                                    }
                                }

                                // In this branch the options are modified only when a mapper
                                // exists; with no mapper the scene keeps the options set in
                                // ConstructScene.
                                options.AssignAttribute("environment_function",
                                    new Ref {Reference = environmentMapper.ActiveEnvironmentShader});
                                options.AssignAttribute("environment_thumbnail", true);
                                raytraceTransaction.ModifyOptions(OptionsName, options);
                            }
                        }
                        else
                        {
                            // Every renderer other than ProRender and Stellar.
                            var options = new Options();
                            if (environmentMapper != null)
                            {
                                options.AssignAttribute("environment_function",
                                    new Ref {Reference = environmentMapper.ActiveEnvironmentShader});
                                raytraceTransaction.ModifyAttributes(OptionsName, options);
                            }
                            else
                            {
                                // Fallback environment built once. The image, texture and shader
                                // are all cached in the fields together.
                                if (this.defaultEnvironmentImage == null)
                                {
                                    // The embedded DDS resource is read from the assembly that
                                    // contains DeviceManager. It is copied to a temp file because
                                    // the image manager loads images from a path.
                                    using (var defaultEnvironmentExrStream = Assembly.GetAssembly(typeof(DeviceManager))
                                        .GetManifestResourceStream(
                                            "Daldarix.UDrive.Drawing.Resources.Environments.PaletteEnv_base.dds"))
                                    {
                                        // The fixed temp file name is deleted first so that each
                                        // write starts from an empty file.
                                        var tempPath = Path.Combine(PathSettings.FolderPaths.TempViz, "x.dds");
                                        if (File.Exists(tempPath))
                                        {
                                            File.Delete(tempPath);
                                        }

                                        Common.Base.General.StreamOperations.WriteStreamToFile(
                                            defaultEnvironmentExrStream, tempPath);
                                        var image = this.imageManager.LoadImage(tempPath,
                                            new Common.Interfaces.Progress.DummyProgressState());
                                        this.defaultEnvironmentImage =
                                            Daldarix.Raytrace.RendererApi.Mapper.Mappers.TextureMapper.BuildImage(
                                                image, false, false, true, false);
                                        // The texture refers to its image by name, and that name
                                        // must equal the one declared with DeclareImage below.
                                        this.defaultEnvironmentTexture = new Common.Interfaces.Raytrace.Data.Texture
                                        {
                                            Image = "DefaultEnvironmentImage"
                                        };
                                    }

                                    // A spherical environment function whose "tex" parameter
                                    // refers to the texture by the name declared below.
                                    this.defaultEnvironmentShader = new Daldarix.Common.Interfaces.Raytrace.Data.Function
                                    {
                                        FunctionDecl = "mdl::base::environment_spherical(texture_2d)"
                                    };
                                    this.defaultEnvironmentShader.AssignAttribute("tex",
                                        new Ref {Reference = "DefaultEnvironmentTexture"});
                                    this.defaultEnvironmentShader.AssignAttribute("intensity", 1.0f);
                                    this.defaultEnvironmentShader.AssignAttribute("radius", 5.0f);
                                    this.defaultEnvironmentShader.AssignAttribute("imageheight", 2.0f);
                                    this.defaultEnvironmentShader.AssignAttribute("gamma", 1.0f);
                                    this.defaultEnvironmentShader.AssignAttribute("rotation", 0.0f);
                                }

                                // The cached objects are declared again in each fallback render's
                                // transaction. The names used here tie the options to the shader,
                                // the shader to the texture and the texture to the image.
                                raytraceTransaction.DeclareImage("DefaultEnvironmentImage",
                                    this.defaultEnvironmentImage);
                                raytraceTransaction.DeclareTexture("DefaultEnvironmentTexture",
                                    this.defaultEnvironmentTexture);
                                raytraceTransaction.DeclareShader("DefaultEnvironmentShader",
                                    this.defaultEnvironmentShader);

                                options.AssignAttribute("environment_function",
                                    new Ref {Reference = "DefaultEnvironmentShader"});
                            }

                            raytraceTransaction.ModifyAttributes(OptionsName, options);
                        }

                        // Re-points the scene to the same camera instance, options and root group
                        // that ConstructScene declared.
                        var scene = new Scene
                        {
                            CameraInstance = CameraInstanceName,
                            Options = OptionsName,
                            RootGroup = RootGroupName,
                        };
                        raytraceTransaction.ModifyScene(SceneName, scene);
                    }
                });

                // Rendering happens while the lock is still held, so no other material can change
                // the scene until this thumbnail is done.
                return this.DoRenderThumbnail();
            }
        }

        /// <summary>
        /// Builds the sphere, camera, group hierarchy and options in one committed transaction,
        /// then creates the renderer and the render target for that scene.
        /// </summary>
        public override void ConstructScene()
        {
            // Camera matrix from PolarCamera, centred on (0,1,0), which is also where the sphere's
            // transform puts its centre.
            var cameraCamMtx = Matrix34.PolarCamera(new Float3(0.0f, 1.0f, 0.0f), 4.0f, 0.1f, 0.3f,
                (float) Math.PI);
            // The 30 degree field of view drives the camera focal length. The texture-coordinate
            // projection uses 0.75 of it, which is 22.5 degrees.
            var FOV = MathHelpers.DegreesToRadians(30.0f);
            var cameraProjMtx = Matrix44.PerspectiveFov(FOV * 0.75f, 1.0f, 0.0f, 100.0f);

            // Unit-radius sphere with identity axes, translated by (0,1,0).
            var sphereData = new ProceduralSphereData(1.0f)
            {
                Transform = new Matrix34(new Float3(1.0f, 0.0f, 0.0f), new Float3(0.0f, 1.0f, 0.0f),
                    new Float3(0.0f, 0.0f, 1.0f), new Float3(0.0f, 1.0f, 0.0f))
            };
            var mesh = ProceduralMeshCreator.GenerateProcedural(ProceduralMeshType.Sphere, sphereData);
            // The UVs are projected from a view matrix with its b axis negated, inverted and
            // combined with the projection, so the material texture is mapped in perspective from
            // the camera.
            var cam = cameraCamMtx;
            cam.b = cam.b * -1.0f;
            var coordMap = new TextureCoordinateMappingPerspective(cam.Invert().ToMatrix44() * cameraProjMtx);
            MeshOperator.BuildTextureCoordinates(mesh, coordMap);

            var raytracer = this.RendererApiProvider.RendererApi;
            // Accurate mode is used when the active configuration supports it, otherwise Fast;
            // whether a denoiser is available depends on that choice.
            var renderingMethod = raytracer.SupportsAccurateRenderModeWithActiveConfiguration()
                ? RenderingMethodEnum.Accurate
                : RenderingMethodEnum.Fast;

            var supportsDenoiser = this.SupportsDenoiser(renderingMethod);
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                using (var raytraceTransaction = raytracer.CreateTransaction(SceneName))
                {
                    // The first texture coordinate set's Tex2 values become the mesh UVs.
                    raytraceTransaction.DeclareTriangleMesh(ObjectName, new TriangleMesh
                    {
                        Faces = mesh.Faces,
                        Vertices = mesh.Vertices,
                        Normals = mesh.Normals,
                        UVs = mesh.TextureCoordinates[0].Tex2
                    });
                    raytraceTransaction.DeclareInstance(ObjectInstanceName, new Instance {Attached = ObjectName});
                    raytraceTransaction.SetInstanceTransform(ObjectInstanceName, new InstanceTransform
                        {Transform = Matrix34.Identity});

                    // Aspect 1.0 matches the square resolution. FocalLength is 0.012 / tan(15
                    // degrees), which is 0.012 / 0.2679, about 0.0448.
                    var camera = new Camera
                    {
                        BackplateLensEffectsEnabled = false,
                        BackplateTonemappingEnabled = false,
                        Aperture = 0.0240000002086163f,
                        Aspect = 1.0,
                        FocalLength = (double) (0.012f / (float) Math.Tan(FOV * 0.5f)),
                        Orthographic = false,
                        ResolutionX = THUMBNAIL_RESOLUTION,
                        ResolutionY = THUMBNAIL_RESOLUTION
                    };
                    // Tonemapping attributes for the camera, with the tonemapper set to
                    // photographic exposure and the internal tonemapper enabled.
                    camera.AssignAttribute("mip_whitepoint", Color3F.White);
                    camera.AssignAttribute("mip_vignetting", 0.0f);
                    camera.AssignAttribute("mip_crush_blacks", 0.0f);
                    camera.AssignAttribute("mip_burn_highlights", 1.0f);
                    camera.AssignAttribute("mip_saturation", 1.0f);
                    camera.AssignAttribute("mip_gamma", 2.2f);
                    camera.AssignAttribute("mip_cm2_factor", 1.0f);
                    camera.AssignAttribute("mip_film_iso", 100.0f);
                    camera.AssignAttribute("mip_camera_shutter", 1.0f);
                    camera.AssignAttribute("mip_f_number", 1.0f);
                    camera.AssignAttribute("tm_tonemapper", "mia_exposure_photographic");
                    camera.AssignAttribute("iray_internal_tonemapper", true);
                    raytraceTransaction.DeclareCamera(CameraName, camera);

                    // The camera is placed through its instance transform using the untouched
                    // polar camera matrix.
                    raytraceTransaction.DeclareInstance(CameraInstanceName, new Instance {Attached = CameraName});
                    raytraceTransaction.SetInstanceTransform(CameraInstanceName,
                        new InstanceTransform {Transform = cameraCamMtx});

                    // The hierarchy is root group containing the object group (which holds the
                    // sphere instance) and the camera instance. The scene refers to the root
                    // group.
                    var group = new Group();
                    group.Attached.Add(ObjectInstanceName);
                    raytraceTransaction.DeclareGroup(GroupName, group);
                    var rootGroup = new Group();
                    rootGroup.Attached.Add(GroupName);
                    rootGroup.Attached.Add(CameraInstanceName);
                    rootGroup.AssignAttribute("visible", true);
                    raytraceTransaction.DeclareGroup(RootGroupName, rootGroup);

                    var options = new Options();
                    // The environment is sampled at 64x32, a 2:1 ratio.
                    options.AssignAttribute("iray_environment_resolution_x", 64);
                    options.AssignAttribute("iray_environment_resolution_y", 32);
                    // Sample count comes from the renderer details, and time is capped by
                    // progressive_rendering_max_time.
                    options.AssignAttribute("progressive_rendering_max_samples",
                        this.RendererApiProvider.RendererApi.Details.ThumbnailRenderPasses);
                    options.AssignAttribute("progressive_rendering_max_time", 2);
                    if (supportsDenoiser)
                    {
                        options.AssignAttribute("post_denoiser_enabled",
                            this.RendererApiProvider.RendererApi.Details.ThumbnailsUseDenoiser);
                        // The denoiser starts at one fifth of the passes: 100 passes start it at
                        // 20, and 3 passes give 3/5 = 0, which Math.Max raises to 1.
                        options.AssignAttribute("post_denoiser_start_iteration",
                            Math.Max(1, this.RendererApiProvider.RendererApi.Details.ThumbnailRenderPasses / 5));
                    }

                    options.AssignAttribute("filter", 2);
                    options.AssignAttribute("radius", 1.5f);
                    options.AssignAttribute("matte_area_lights_visible", true);
                    options.AssignAttribute("force_builtin_bump_linear_gamma", true);
                    raytraceTransaction.DeclareOptions(OptionsName, options);

                    raytraceTransaction.DeclareScene(SceneName, new Scene
                    {
                        CameraInstance = CameraInstanceName,
                        Options = OptionsName,
                        RootGroup = RootGroupName,
                    });

                    // Nothing declared above takes effect until this commit.
                    raytraceTransaction.Commit();
                }
            });

            // The renderer and render target are created after the commit, outside the dispatcher
            // call, and stored in base-class properties.
            this.SceneRenderer = raytracer.CreateRenderer(SceneName, renderingMethod, true, SceneName);
            this.RenderTarget = raytracer.CreateRenderTarget(RenderTargetOptions.Default, SceneName);
            // The denoiser is enabled only when the rendering method supports it and the renderer
            // details ask for it on thumbnails.
            this.RenderTarget.DenoiserEnabled = supportsDenoiser &&
                                                this.RendererApiProvider.RendererApi.Details.ThumbnailsUseDenoiser;
            this.RenderTarget.SetSize(THUMBNAIL_RESOLUTION, THUMBNAIL_RESOLUTION);
        }

        protected override void ShutdownScene()
        {
            // After the base teardown, both flags are cleared so the next RenderThumbnail rebuilds
            // the scene and declares the sky shader again instead of modifying it.
            base.ShutdownScene();
            this.materialSceneCreated = false;
            this.physicalSkyShaderCreated = false;
        }
    }
}
