/*
 * Turns a stream of named declare, modify and delete calls (cameras, groups, instances, triangle
 * meshes, materials, lights, decals, options, images) into Rpr* render objects that share one
 * RprContext and RprScene. Each public call first updates a Viz* wrapper in a name-keyed
 * dictionary. A Sync* method then walks from that wrapper to everything that depends on it:
 * instances, group members, meshes using a material, lights using a shader graph and decals using
 * a function. Along the way it creates, updates or disposes the matching Rpr* objects. Almost
 * every setter sits behind an equality test, so Dirty and PostProcessing.Dirty are raised mostly
 * when a rendered value really changes. The root camera instance, root group and root options
 * picked by ModifyScene decide which settings reach the scene, and Dispose deletes every declared
 * object before it releases the scene.
 */
namespace LANLETRA.ProRender.Adapter
{
    using global::LANLETRA.ProRender.Adapter.Environment;
    using global::LANLETRA.ProRender.Adapter.Lights;
    using global::LANLETRA.ProRender.Adapter.Materials;
    using global::LANLETRA.ProRender.Adapter.Viz;
    using global::LANLETRA.ProRender.Common;
    using global::LANLETRA.ProRender.RadeonProRender;
    using global::LANLETRA.ProRender.RadeonProRender.Lights;
    using global::LANLETRA.ProRender.RadeonProRender.MaterialNodes;
    using global::Daldarix.Common.Base.Types;
    using global::Daldarix.Common.Interfaces.Raytrace;
    using global::Daldarix.Common.Interfaces.Raytrace.Data;
    using static global::FireRender.LANLETRA.RenderEngine.Core.Rpr;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Numerics;
    using MaterialData = global::Daldarix.Common.Interfaces.Raytrace.Data.Material;

    /// <summary>
    /// Per-context translation state; subclasses can override the virtual Supports* properties and
    /// CuttingPlanesLimit to switch features off for a renderer that lacks them.
    /// </summary>
    internal class RprTransactionState : Disposable
    {
        /// <summary>
        /// Becomes LimitIterations when the root options have no
        /// "progressive_rendering_max_samples" attribute.
        /// </summary>
        const int DefaultLimitIterations = 100000;
        /// <summary>
        /// Vertical translation SyncGround gives the ground catcher plane, so the plane sits just
        /// below Y = 0.
        /// </summary>
        const float GroundCatchersOffset = -0.00025f;
        /// <summary>
        /// Passed with the dome radius to the environment sphere in SyncEnvSphere.
        /// </summary>
        const float FlattenFloorOffset = -0.0025f;

        /// <summary>
        /// Set at the start of Dispose. While it is true, TryGetMaterialOf reports no material, so
        /// the Delete calls made during teardown cannot declare placeholder materials.
        /// </summary>
        bool _disposing;

        readonly RprContext _context;
        readonly IRprEnvironmentSphere _environmentSphere;
        /// <summary>
        /// Created in the constructor and never stored in _shapes, so Delete never touches it;
        /// SyncGround sets its scale, offset and visibility.
        /// </summary>
        readonly RprShape _groundCatchersPlane;
        /// <summary>
        /// Shared by the ground plane and by every mesh shape flagged as a shadow or reflection
        /// catcher (see SyncVizTriangleMeshMaterial).
        /// </summary>
        readonly RprCatchersMaterial _groundCatchersMaterial;

        /// <summary>
        /// Last image handed to Scene.SetBackgroundImage, compared by reference so the scene is
        /// only reset, and marked dirty, when the image object changes.
        /// </summary>
        RprImage _backgroundImage;
        /// <summary>
        /// Last image handed to the environment sphere, compared by reference in
        /// SyncEnvironmentImage for the same reason.
        /// </summary>
        RprImage _environmentImage;

        public RprScene Scene { get; }

        public RprCamera RootCamera { get; private set; }

        /// <summary>
        /// Null when there is no root camera instance or when the object it is attached to is not a
        /// camera.
        /// </summary>
        public Camera VizRootCamera => ((_vizRootCameraInstance?.Attached as VizObject<Camera>)?.Object);

        /// <summary>
        /// Read from the root options in SyncVizOptions; stays at its default of 0 until root
        /// options are synced, and DefaultLimitIterations is used when the attribute is absent.
        /// </summary>
        public int LimitIterations { get; private set; }

        public float LensStereoOffset { get; private set; }

        /// <summary>
        /// Pixel region of the root camera image, set by SyncTiling; SyncBackgroundImage uses it to
        /// crop the backplate to the same region.
        /// </summary>
        public Tile Tile { get; private set; }

        public bool HasBackgroundImage { get; private set; }

        public bool HasFiniteEnvSphere
        {
            get { return _environmentSphere is RprFiniteEnvSphere; }
        }

        /// <summary>
        /// Feature switches: each defaults to true except the finite sphere, which follows an
        /// environment variable, and each gates the matching code path below (lat-long camera mode,
        /// exposure, subdivision, displacement, motion transforms, contour flags).
        /// </summary>
        protected virtual bool SupportsLatitudeLongitude360 => true;

        protected virtual bool SupportsCameraExposure => true;

        protected virtual bool SupportsSubdivision => true;

        protected virtual bool SupportsDisplacementMaterial => true;

        protected virtual bool SupportsFiniteEnvSphere => RprApi.EnvironmentVariables.UseFiniteEnvSphere;

        protected virtual bool SupportsSettingNullToEnvironmentLight => true;

        protected virtual bool SupportsMotionBlur => true;

        public virtual bool SupportsContourRendering => true;

        /// <summary>
        /// Caps how many cutting-plane slots SyncVizOptions writes to the context; the default puts
        /// no practical limit on the count.
        /// </summary>
        protected virtual int CuttingPlanesLimit => int.MaxValue;

        /// <summary>
        /// Render cameras are keyed by camera instance name, not by camera name, because a camera
        /// object only gets render objects through its instances.
        /// </summary>
        readonly Dictionary<string, RprCamera> _cameras = new Dictionary<string, RprCamera>();
        /// <summary>
        /// Backplate and environment images are keyed by options name, so each options object owns
        /// at most one of each.
        /// </summary>
        readonly Dictionary<string, RprImage> _backplateImages = new Dictionary<string, RprImage>();
        readonly Dictionary<string, RprImage> _environmentImages = new Dictionary<string, RprImage>();
        /// <summary>
        /// Keyed by mesh name or instance name; values are an RprShape for a mesh, and an
        /// RprShapeInstance or a full RprShape for an instance.
        /// </summary>
        readonly Dictionary<string, RprShapeBase> _shapes = new Dictionary<string, RprShapeBase>();
        /// <summary>
        /// Created on first sync of a material and kept until Delete or Dispose.
        /// </summary>
        readonly Dictionary<string, RprMaterial> _materials = new Dictionary<string, RprMaterial>();
        /// <summary>
        /// Point-like lights and area lights are kept apart, both keyed by light instance name; an
        /// area light is attached to the scene as a shape rather than as a light.
        /// </summary>
        readonly Dictionary<string, RprLight> _lights = new Dictionary<string, RprLight>();
        readonly Dictionary<string, RprAreaLight> _areaLights = new Dictionary<string, RprAreaLight>();

        /// <summary>
        /// Rpr images keyed by image name; Delete disposes the entry for a deleted image and
        /// Dispose disposes whatever is left.
        /// </summary>
        public Dictionary<string, RprImage> TextureImages { get; } = new Dictionary<string, RprImage>();
        /// <summary>
        /// Cache of world-space surface area per shape, filled by GetShapeArea and evicted by
        /// DisposeShapeAndRemove.
        /// </summary>
        readonly Dictionary<RprShapeBase, ShapeArea> _shapesAreas = new Dictionary<RprShapeBase, ShapeArea>();

        /// <summary>
        /// An area together with the absolute scale it was computed under; GetShapeArea reuses it
        /// only while the shape's current scale matches within 0.0001 on each axis.
        /// </summary>
        private readonly struct ShapeArea
        {
            public float Area { get; }

            public Vector3 Scale { get; }

            public ShapeArea(float area, Vector3 scale)
            {
                Area = area;
                Scale = scale;
            }
        }

        /// <summary>
        /// Registry of every declared object except shader graphs and light profiles. All kinds
        /// share one key space, so a second Add under a used name throws ArgumentException, and a
        /// name reused across kinds makes the casts below throw InvalidCastException.
        /// </summary>
        private readonly Dictionary<string, VizObject> _vizObjects = new Dictionary<string, VizObject>();
        private readonly Dictionary<string, VizShaderGraph> _vizShaderGraphs = new Dictionary<string, VizShaderGraph>();
        private readonly Dictionary<string, VizLightProfile> _vizLightProfiles = new Dictionary<string, VizLightProfile>();

        /// <summary>
        /// The three roots chosen by ModifyScene: only changes to the root camera instance mark the
        /// state dirty, and only the root options reach the scene, context and post processing.
        /// </summary>
        VizObject _vizRootGroup;
        VizInstance _vizRootCameraInstance;
        VizOptions _vizRootOptions;

        /// <summary>
        /// Settings read after rendering; its own Dirty flag is raised alongside the state's Dirty
        /// whenever one of its values changes.
        /// </summary>
        public PostProcessing PostProcessing { get; private set; } = new PostProcessing();

        /// <summary>
        /// Plane equations last pushed to the context, each stored as (normal x, normal y, normal
        /// z, d).
        /// </summary>
        public List<Vector4> CuttingPlanes { get; private set; } = new List<Vector4>();

        /// <summary>
        /// Starts true so the first frame renders; MarkDirty only ever sets it, and nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool Dirty
        {
            get;
            set;
        } = true;

        /// <summary>
        /// Capability flags enabled in the constructor; PrepareMaterialForShape reads Blend to
        /// choose how decals are combined with a material.
        /// </summary>
        public RprMaterialNodesSupport MaterialNodesSupport { get; } = new RprMaterialNodesSupport();

        public RprUberSupport UberSupport { get; } = new RprUberSupport();

        /// <summary>
        /// Every visibility flag whose state counts as "visible"; SetShapeVisibility compares them
        /// before and after a change and IsVisible tests whether any is set.
        /// </summary>
        private static readonly HashSet<ShapeInfo> VisibilityFlags = new HashSet<ShapeInfo>
        {
            ShapeInfo.VISIBILITY_PRIMARY_ONLY_FLAG,
            ShapeInfo.VISIBILITY_DIFFUSE,
            ShapeInfo.VISIBILITY_GLOSSY_REFLECTION,
            ShapeInfo.VISIBILITY_GLOSSY_REFRACTION,
            ShapeInfo.VISIBILITY_LIGHT,
            ShapeInfo.VISIBILITY_RECEIVE_SHADOW,
            ShapeInfo.VISIBILITY_REFLECTION,
            ShapeInfo.VISIBILITY_REFRACTION,
            ShapeInfo.VISIBILITY_SHADOW,
            ShapeInfo.VISIBILITY_TRANSPARENT
        };

        /// <summary>
        /// This cache is shared by all instances of the class. Declaring a name again, in any
        /// state, replaces its image.
        /// </summary>
        private static readonly Dictionary<string, Image> VizImages = new Dictionary<string, Image>();

        /// <summary>
        /// Builds the scene, the environment sphere and the ground catcher plane; thumbnail
        /// rendering always gets an infinite sphere even when a finite one is supported.
        /// </summary>
        public RprTransactionState(RprContext context, bool thumbnailRendering)
        {
            // Turns on the material node and uber features the material code may use; these
            // settings are read later, not applied here.
            MaterialNodesSupport.BumpMap = true;
            MaterialNodesSupport.RoundedCorner = true;
            MaterialNodesSupport.ToonClosure = true;
            MaterialNodesSupport.BufferSampler = true;
            MaterialNodesSupport.Blend = true;

            UberSupport.CoatingTransmissionColorAndThickness = true;
            UberSupport.DiffuseRoughness = true;
            UberSupport.SSS = true;
            UberSupport.Sheen = true;
            UberSupport.RefractionCaustics = true;
            UberSupport.RefractionNormal = true;

            _context = context;
            Scene = new RprScene(context);

            // A finite sphere needs both the feature switch and a non-thumbnail render; in every
            // other case the infinite sphere is built with the null-light setting passed along.
            if (!SupportsFiniteEnvSphere || thumbnailRendering)
            {
                _environmentSphere = new RprInfiniteEnvSphere(context, Scene, this, SupportsSettingNullToEnvironmentLight);
            }
            else
            {
                _environmentSphere = new RprFiniteEnvSphere(context, Scene, this);
            }

            // The ground plane is a unit plane facing +Y, flagged as both shadow and reflection
            // catcher and given the catcher material. It is attached at once; SyncGround later
            // sets its real scale, offset and visibility.
            _groundCatchersMaterial = new RprCatchersMaterial(context);
            _groundCatchersPlane = RprShape.CreatePlane(context, 1.0f, Vector3.UnitY);
            _groundCatchersPlane.SetShadowCatcher(true);
            _groundCatchersPlane.SetReflectionCatcher(true);
            _groundCatchersPlane.SetMaterial(_groundCatchersMaterial.MaterialNode);
            Scene.AttachShape(_groundCatchersPlane);
            SetShapeVisibility(_groundCatchersPlane, isShadowRefletionCatcher: true, enabled: true, firstHitVisibility: true);
        }

        /// <summary>
        /// Raises the flag that tells callers the scene must be re-rendered.
        /// </summary>
        public void MarkDirty()
        {
            Dirty = true;
        }

        /// <summary>
        /// Lets change checks mark the state dirty only when the changed object can affect the
        /// image (visible, or the root camera).
        /// </summary>
        public void MarkDirtyIf(bool condition)
        {
            if (condition)
            {
                MarkDirty();
            }
        }

        /// <summary>
        /// Removes a declared object by name. Its render object is disposed at once, but its Viz
        /// wrapper stays while other instances still refer to it: the wrapper is flagged
        /// DeleteAfterInstances and removed when its last instance goes. Names that are not Viz
        /// objects are treated as shader graphs, light profiles, images or texture mappings.
        /// </summary>
        public void Delete(string objectName)
        {
            if (_vizObjects.TryGetValue(objectName, out var vizObject))
            {
                // Leaving the parent group first updates both the group's lists and the object's
                // parent link, and resyncs the object as ungrouped.
                if (vizObject.Parent != null)
                {
                    GroupInstanceDelete(vizObject.Parent.Name, objectName);
                }

                // The render object kinds are checked in this order and only the first match is
                // disposed; a name normally has one render object at most.
                if (_cameras.TryGetValue(objectName, out var camera))
                {
                    camera.Dispose();

                    _cameras.Remove(objectName);
                }
                else if (_shapes.ContainsKey(objectName))
                {
                    DisposeShapeAndRemove(objectName);
                }
                else if (_materials.TryGetValue(objectName, out var material))
                {
                    material.Dispose();

                    _materials.Remove(objectName);
                }
                else if (_lights.ContainsKey(objectName))
                {
                    DisposeAndRemoveLight(objectName);
                }
                else if (_areaLights.ContainsKey(objectName))
                {
                    DisposeAndRemoveAreaLight(objectName);
                }

                // Drops the back-links by which materials and decals find the meshes they must
                // resync when they change.
                vizObject.Material?.TriangleMeshes.Remove(objectName);

                foreach (var decal in vizObject.DecalMaterials)
                {
                    decal.TriangleMeshes.Remove(objectName);
                }

                // An instance with no instances of its own is unlinked from its target. If that
                // target was waiting for its last instance, the target is deleted too
                // (recursively). An instance that is itself instanced is only flagged.
                if (vizObject is VizInstance vizInstance)
                {
                    if (!vizInstance.Instances.Any())
                    {
                        vizInstance.Attached.Instances.Remove(objectName);

                        if (vizInstance.Attached.DeleteAfterInstances && !vizInstance.Attached.Instances.Any())
                        {
                            Delete(vizInstance.Attached.Name);
                        }

                        _vizObjects.Remove(objectName);
                    }
                    else
                    {
                        vizInstance.DeleteAfterInstances = true;
                    }
                }
                else
                {
                    // A plain object that still has instances keeps its wrapper so those instances
                    // stay valid; their own deletion later finishes the job.
                    if (vizObject.Instances.Any())
                    {
                        vizObject.DeleteAfterInstances = true;
                    }
                    else
                    {
                        // Options own the backplate and environment images stored under their
                        // name, so those are disposed with them.
                        if (vizObject is VizOptions)
                        {
                            if (_backplateImages.TryGetValue(objectName, out var image))
                            {
                                image.Dispose();

                                _backplateImages.Remove(objectName);
                            }

                            if (_environmentImages.TryGetValue(objectName, out image))
                            {
                                image.Dispose();

                                _environmentImages.Remove(objectName);
                            }
                        }
                        else if (vizObject is VizDecal vizDecal)
                        {
                            vizDecal.Projection?.Refers.Remove(objectName);
                            vizDecal.CoordinateProjection?.Refers.Remove(objectName);
                        }

                        _vizObjects.Remove(objectName);
                    }
                }
            }
            else
            {
                // Each of these removals is a no-op when the name is absent, so one name can clear
                // any of these registries.
                _vizShaderGraphs.Remove(objectName);
                _vizLightProfiles.Remove(objectName);
                VizImages.Remove(objectName);
                VizImagesToVizTextures.Remove(objectName);

                if (TextureImages.TryGetValue(objectName, out var image))
                {
                    image.Dispose();
                    TextureImages.Remove(objectName);
                }
            }
        }

        /// <summary>
        /// Deleting a mesh uses the same path as any other object.
        /// </summary>
        public void DeleteTriangleMesh(string meshName)
        {
            Delete(meshName);
        }

        /// <summary>
        /// Resyncs every instance that refers to the given object, for example after a mesh, camera
        /// or decal changed.
        /// </summary>
        private void SyncVizInstancesOf(VizObject vizObject)
        {
            foreach (var vizInstance in vizObject.Instances.Values)
            {
                SyncVizInstance(vizInstance);
            }
        }

        /// <summary>
        /// Dispatches on the type of the object an instance points at; the first matching case wins
        /// and unmatched types are ignored.
        /// </summary>
        private void SyncVizInstance(VizInstance vizInstance)
        {
            switch (vizInstance.Attached)
            {
                case VizObject<Camera> vizCamera:
                    SyncVizCameraInstance(vizCamera, vizInstance);
                    break;

                case VizObject<TriangleMesh> vizTriangleMesh:
                    SyncVizTriangleMesh(vizInstance);
                    break;

                // Instancing a group does not create render objects under the instance name; it
                // resyncs the group's members instead.
                case VizGroup vizGroup:
                    foreach (var vizObject in vizGroup.Attached.Values)
                    {
                        SyncVizObject(vizObject);
                    }
                    break;


                case VizLight vizLight:
                    SyncVizLightInstance(vizLight, vizInstance);
                    break;

                case VizDecal vizDecal:
                    SyncVizDecalInstance(vizDecal, vizInstance);
                    break;

                // An instance of an instance whose target is a decal is a decal attachment,
                // handled by SyncVizDecalAttach.
                case VizInstance instance:
                    if (instance.Attached is VizDecal vd)
                    {
                        SyncVizDecalAttach(vd, instance);
                    }

                    break;
            }
        }

        /// <summary>
        /// Entry point after any wrapper changes: routes the wrapper to the Sync method for its
        /// type, which then propagates to dependants.
        /// </summary>
        private void SyncVizObject(VizObject @object)
        {
            switch (@object)
            {
                case VizInstance vizInstance:
                    SyncVizInstance(vizInstance);
                    break;

                // A camera object has no render object of its own, only its instances do.
                case VizObject<Camera> vizCamera:
                    SyncVizInstancesOf(vizCamera);
                    break;

                // The base shape is synced before the instances because an RprShapeInstance is
                // built from the base shape found in _shapes.
                case VizObject<TriangleMesh> vizTriangleMesh:
                    SyncVizTriangleMesh(vizTriangleMesh);
                    SyncVizInstancesOf(vizTriangleMesh);
                    break;

                case VizFunction vizFunction:
                    SyncVizFunction(vizFunction);
                    break;

                case VizGroup vizGroup:
                    foreach (var vizObject in vizGroup.Attached.Values)
                    {
                        SyncVizObject(vizObject);
                    }
                    break;

                case VizOptions vizOptions:
                    SyncVizOptions(vizOptions);
                    break;

                case VizMaterial vizMaterial:
                    SyncVizMaterial(vizMaterial);
                    break;

                case VizShaderGraph vizShaderGraph:
                    SyncVizShaderGraph(vizShaderGraph);
                    break;

                case VizLight vizLight:
                    SyncVizLight(vizLight);
                    break;

                case VizDecal vizDecal:
                    SyncVizDecal(vizDecal);
                    break;
            }
        }

        /// <summary>
        /// Creates or updates the render camera for one camera instance. Each property is compared
        /// with the camera's current value and written only when it differs or the mode just
        /// changed, and only the root camera instance marks the state dirty. The root camera then
        /// also refreshes tiling, post processing, stereo offset, backplate and ground.
        /// </summary>
        private void SyncVizCameraInstance(VizObject<Camera> vizCamera, VizInstance vizInstance)
        {
            // Render cameras are created lazily on the first sync of an instance.
            if (!_cameras.TryGetValue(vizInstance.Name, out var rprCamera))
            {
                rprCamera = new RprCamera(_context);
                _cameras.Add(vizInstance.Name, rprCamera);
            }

            vizInstance.GetVisibilityAndTransformInVizGraph(out var visibilityTopAttached, out var visibility, out var motionBlurSupport, out var transform, out var motionTransform);
            // One motion transform when motion blur is both supported and enabled for this
            // instance, otherwise zero.
            uint motionTransformCount = (uint)(SupportsMotionBlur && motionBlurSupport ? 1 : 0);
            // Non-root cameras are still kept up to date, so switching the root later needs no
            // resync, but their changes do not trigger a re-render.
            var isRoot = ReferenceEquals(vizInstance, _vizRootCameraInstance);

            var mode = CameraMode.PERSPECTIVE;

            // A "spherical" lens distortion attribute selects the 360 latitude-longitude mode,
            // which takes precedence over orthographic.
            var latitudeLongitude360 = SupportsLatitudeLongitude360 && vizCamera.AttributeSet.TryGetValue("miAlens_distortion_type", out string i) && i == "spherical";
            var orthographic = vizCamera.Object.Orthographic;

            if (latitudeLongitude360)
            {
                mode = CameraMode.LATITUDE_LONGITUDE_360;
            }
            else if (orthographic)
            {
                mode = CameraMode.ORTHOGRAPHIC;
                orthographic = true;
            }

            var modeChanged = false;

            // A mode change forces every later property in this method to be rewritten even when
            // its value is unchanged, because every test below also checks modeChanged.
            if (rprCamera.GetMode() != mode)
            {
                modeChanged = true;
                rprCamera.SetMode(mode);

                MarkDirtyIf(isRoot);
            }

            float nearPlane;
            float farPlane;

            if (orthographic)
            {
                // A negative ClipMin is clamped to 0.
                nearPlane = Math.Max((float)vizCamera.Object.ClipMin, 0);
                farPlane = (float)vizCamera.Object.ClipMax;

                // 2 = orthoHeight * 2
                float orthoWidth = (float)(vizCamera.Object.OrthoHeight * 2 * vizCamera.Object.GetAspectRatio());
                // Example: OrthoHeight 5 with aspect 1.5 gives a width of 15 and, below, a height
                // of 10.
                if (rprCamera.GetOrthoWidth() != orthoWidth || modeChanged)
                {
                    rprCamera.SetOrthoWidth(orthoWidth);

                    MarkDirtyIf(isRoot);
                }

                float orthoHeight = (float)(vizCamera.Object.OrthoHeight * 2);
                if (rprCamera.GetOrthoHeight() != orthoHeight || modeChanged)
                {
                    rprCamera.SetOrthoHeight(orthoHeight);

                    MarkDirtyIf(isRoot);
                }

                if (rprCamera.GetTransform() != transform || modeChanged)
                {
                    rprCamera.SetTransform(transform);

                    MarkDirtyIf(isRoot);
                }
            }
            else
            {
                // Perspective and lat-long cameras use fixed clip planes of 0 and 10000.
                nearPlane = 0;
                farPlane = 10000;

                // With depth of field off, focus distance is 1 and the f-stop below is
                // float.MaxValue.
                float focusDistance = vizCamera.Object.EnableDepthOfField ? vizCamera.Object.DepthOfFieldDistance : 1f;
                if (rprCamera.GetFocusDistance() != focusDistance || modeChanged)
                {
                    rprCamera.SetFocusDistance(focusDistance);

                    MarkDirtyIf(isRoot);
                }

                // FocalLength is scaled by 1000 before being passed on; for example 0.05 becomes
                // 50.
                float focalLength = (float)vizCamera.Object.FocalLength * 1000;
                if (rprCamera.GetFocalLength() != focalLength || modeChanged)
                {
                    rprCamera.SetFocalLength(focalLength);

                    MarkDirtyIf(isRoot);
                }

                // With depth of field on, the f-stop is CalculateFStop of focal length and
                // aperture radius, multiplied by π.
                float fStop = vizCamera.Object.EnableDepthOfField ? MathExtensions.CalculateFStop((float)vizCamera.Object.FocalLength, vizCamera.Object.ApertureRadius) * (float)Math.PI : float.MaxValue;
                if (rprCamera.GetFStop() != fStop || modeChanged)
                {
                    rprCamera.SetFStop(fStop);

                    MarkDirtyIf(isRoot);
                }

                // Position is the transformed origin, the view direction is the transformed local
                // -Z axis and up is the transformed local +Y axis; LookAt runs only if any of the
                // three differ.
                var translation = Vector3.Transform(Vector3.Zero, transform);
                var lookAt = translation + Vector3.TransformNormal(-Vector3.UnitZ, transform);
                var up = Vector3.TransformNormal(Vector3.UnitY, transform);
                if (rprCamera.GetPosition() != translation || rprCamera.GetLookAt() != lookAt || rprCamera.GetUp() != up
                    || modeChanged)
                {
                    rprCamera.LookAt(translation, lookAt, up);

                    MarkDirtyIf(isRoot);
                }
            }

            if (rprCamera.GetNearPlane() != nearPlane || modeChanged)
            {
                rprCamera.SetNearPlane(nearPlane);

                MarkDirtyIf(isRoot);
            }

            if (rprCamera.GetFarPlane() != farPlane || modeChanged)
            {
                rprCamera.SetFarPlane(farPlane);

                MarkDirtyIf(isRoot);
            }

            if (rprCamera.GetMotionTransformCount() != motionTransformCount || modeChanged)
            {
                rprCamera.SetMotionTransformCount(motionTransformCount);

                MarkDirtyIf(isRoot);
            }

            // The single motion transform is compared as a one-element sequence, so it is
            // rewritten only when it changed.
            if (SupportsMotionBlur && motionBlurSupport && !rprCamera.GetMotionTransforms().SequenceEqual(new[] { motionTransform }))
            {
                rprCamera.SetMotionTransform(motionTransform, 0);

                MarkDirtyIf(isRoot);
            }

            // Backplate cropping and aspect, post processing, stereo offset and ground visibility
            // all depend on the root camera, so they are refreshed whenever it syncs.
            if (isRoot)
            {
                SyncTiling();
                SyncPostProcessing();
                SyncLensStereoOffset();

                if (_vizRootOptions != null)
                {
                    SyncBackgroundImage(_vizRootOptions);
                    SyncGround(_vizRootOptions);
                }
            }
        }

        /// <summary>
        /// Declaring and modifying share one path: update the wrapper if it exists, create it
        /// otherwise.
        /// </summary>
        public void DeclareCamera(string cameraName, Camera camera)
        {
            ModifyCamera(cameraName, camera);
        }

        /// <summary>
        /// Updates or creates the camera wrapper, then resyncs every instance of it.
        /// </summary>
        public void ModifyCamera(string cameraName, Camera vizUpdate)
        {
            if (_vizObjects.TryGetValue(cameraName, out var vizCamera))
            {
                ((VizObject<Camera>)vizCamera).Update(vizUpdate);
            }
            else
            {
                vizCamera = new VizObject<Camera>(cameraName, vizUpdate);
                _vizObjects.Add(cameraName, vizCamera);
            }

            SyncVizObject(vizCamera);
        }

        /// <summary>
        /// Unknown instance names are ignored; a known one gets the transform and a resync of
        /// everything it reaches.
        /// </summary>
        public void SetInstanceTransform(string instanceName, InstanceTransform vizTransform)
        {
            if (_vizObjects.TryGetValue(instanceName, out var vizInstance))
            {
                vizInstance.Transform = vizTransform;

                SyncVizObject(vizInstance);
            }
        }

        /// <summary>
        /// Declaring and modifying a scene share one path.
        /// </summary>
        public void DeclareScene(string sceneName, Scene scene)
        {
            ModifyScene(sceneName, scene);
        }

        /// <summary>
        /// Selects the root camera instance, root group and root options by name. A missing name,
        /// or a name of the wrong kind, sets that root to null. Each root is swapped and resynced
        /// only when the resolved object differs by reference.
        /// </summary>
        public void ModifyScene(string sceneName, Scene vizScene)
        {
            bool isVisualSettingsChanged = false;

            // A null name is replaced by the empty string so the lookup fails and yields null.
            var vizCameraInstance = _vizObjects.GetValueOrDefault(vizScene.CameraInstance ?? string.Empty, null) as VizInstance;
            var cameraInstance = _cameras.GetValueOrDefault(vizScene.CameraInstance ?? string.Empty, null);

            // A new root camera becomes the scene camera (possibly null) and triggers retiling and
            // a re-render.
            if (!ReferenceEquals(_vizRootCameraInstance, vizCameraInstance))
            {
                _vizRootCameraInstance = vizCameraInstance;
                RootCamera = cameraInstance;
                Scene.SetCamera(cameraInstance);

                SyncTiling();

                isVisualSettingsChanged = true;
                MarkDirty();
            }

            var vizRootGroup = _vizObjects.GetValueOrDefault(vizScene.RootGroup ?? string.Empty, null) as VizGroup;
            // The old root group is resynced with RootNode false before the new one is resynced
            // with RootNode true, so members of both trees are updated under the new flag.
            if (!ReferenceEquals(_vizRootGroup, vizRootGroup))
            {
                if (_vizRootGroup != null)
                {
                    _vizRootGroup.RootNode = false;

                    SyncVizObject(_vizRootGroup);
                }

                _vizRootGroup = vizRootGroup;

                if (_vizRootGroup != null)
                {
                    _vizRootGroup.RootNode = true;

                    SyncVizObject(_vizRootGroup);
                }
            }

            var vizOptions = _vizObjects.GetValueOrDefault(vizScene.Options ?? string.Empty, null) as VizOptions;
            // SyncVizOptions already syncs the backplate, so the later backplate call is skipped
            // when new root options arrive.
            if (!ReferenceEquals(_vizRootOptions, vizOptions))
            {
                _vizRootOptions = vizOptions;
                isVisualSettingsChanged = false;

                if (_vizRootOptions != null)
                {
                    SyncVizOptions(_vizRootOptions);
                }
            }

            // A new camera with unchanged options still needs the backplate refreshed, because it
            // depends on camera aspect and tile.
            if (isVisualSettingsChanged && _vizRootOptions != null)
            {
                SyncBackgroundImage(_vizRootOptions);
            }

            // These always run; each marks the state dirty only if its value changed.
            SyncShutterTime();
            SyncPostProcessing();
            SyncLensStereoOffset();
        }

        /// <summary>
        /// Stereo offset comes from the root camera's "mip_lens_stereo_offset", defaulting to 0
        /// when the attribute or camera is absent.
        /// </summary>
        private void SyncLensStereoOffset()
        {
            float lensStereoOffset = VizRootCamera?.GetValueOrDefault("mip_lens_stereo_offset", 0f) ?? 0f;
            if (LensStereoOffset != lensStereoOffset)
            {
                LensStereoOffset = lensStereoOffset;

                MarkDirty();
            }
        }

        /// <summary>
        /// Reads the root camera tile and moves the post-processing tile offset to its bottom-left
        /// corner when it changes; with no root camera nothing changes.
        /// </summary>
        private void SyncTiling()
        {
            if (_vizRootCameraInstance is not null)
            {
                Tile = VizRootCamera.GetTile();

                if (PostProcessing.TileOffset != Tile.BL)
                {
                    PostProcessing.TileOffset = Tile.BL;
                    PostProcessing.Dirty = true;
                    MarkDirty();
                }
            }
        }

        /// <summary>
        /// Copies root camera and root options settings into PostProcessing. Each value falls back
        /// to a default when its attribute is absent and marks both dirty flags only when it
        /// differs. Nothing happens unless both a root camera instance and root options are set.
        /// </summary>
        private void SyncPostProcessing()
        {
            if (_vizRootCameraInstance is not null && _vizRootOptions is not null)
            {
                var camera = VizRootCamera;

                // ToneMap

                if (PostProcessing.ToneMap.Aperture != camera.Aperture)
                {
                    PostProcessing.ToneMap.Aperture = (float)camera.Aperture;

                    PostProcessing.Dirty = true;
                    MarkDirty();
                }

                // The tone-map defaults used when attributes are missing are 1 for burn
                // highlights, shutter, cm2 factor, f-number, saturation and gamma, 0 for crush
                // blacks and vignetting, 100 for ISO and white for the whitepoint.
                var burnHighlights = camera.GetValueOrDefault("mip_burn_highlights", 1f);
                if (PostProcessing.ToneMap.BurnHighlights != burnHighlights)
                {
                    PostProcessing.ToneMap.BurnHighlights = burnHighlights;

                    PostProcessing.Dirty = true;
                    MarkDirty();
                }

                var cameraShutter = camera.GetValueOrDefault("mip_camera_shutter", 1f);
                if (PostProcessing.ToneMap.CameraShutter != cameraShutter)
                {
                    PostProcessing.ToneMap.CameraShutter = cameraShutter;

                    PostProcessing.Dirty = true;
                    MarkDirty();
                }

                var cm2Factor = camera.GetValueOrDefault("mip_cm2_factor", 1f);
                if (PostProcessing.ToneMap.Cm2Factor != cm2Factor)
                {
                    PostProcessing.ToneMap.Cm2Factor = cm2Factor;

                    PostProcessing.Dirty = true;
                    MarkDirty();
                }

                var crushBlacks = camera.GetValueOrDefault("mip_crush_blacks", 0f);
                if (PostProcessing.ToneMap.CrushBlacks != crushBlacks)
                {
                    PostProcessing.ToneMap.CrushBlacks = crushBlacks;

                    PostProcessing.Dirty = true;
                    MarkDirty();
                }

                var filmIso = camera.GetValueOrDefault("mip_film_iso", 100f);
                if (PostProcessing.ToneMap.FilmIso != filmIso)
                {
                    PostProcessing.ToneMap.FilmIso = filmIso;

                    PostProcessing.Dirty = true;
                    MarkDirty();
                }

                var fNumber = camera.GetValueOrDefault("mip_f_number", 1f);
                if (PostProcessing.ToneMap.FNumber != fNumber)
                {
                    PostProcessing.ToneMap.FNumber = fNumber;

                    PostProcessing.Dirty = true;
                    MarkDirty();
                }

                if (PostProcessing.ToneMap.FocalLength != camera.FocalLength)
                {
                    PostProcessing.ToneMap.FocalLength = (float)camera.FocalLength;

                    PostProcessing.Dirty = true;
                    MarkDirty();
                }

                var saturation = camera.GetValueOrDefault("mip_saturation", 1f);
                if (PostProcessing.ToneMap.Saturation != saturation)
                {
                    PostProcessing.ToneMap.Saturation = saturation;

                    PostProcessing.Dirty = true;
                    MarkDirty();
                }

                var vignetting = camera.GetValueOrDefault("mip_vignetting", 0f);
                if (PostProcessing.ToneMap.Vignetting != vignetting)
                {
                    PostProcessing.ToneMap.Vignetting = vignetting;

                    PostProcessing.Dirty = true;
                    MarkDirty();
                }

                var whitepoint = camera.GetValueOrDefault("mip_whitepoint", Color3F.White);
                if (PostProcessing.ToneMap.Whitepoint != whitepoint)
                {
                    PostProcessing.ToneMap.Whitepoint = whitepoint;

                    PostProcessing.Dirty = true;
                    MarkDirty();
                }

                var gamma = camera.GetValueOrDefault("mip_gamma", 1f);
                if (PostProcessing.ToneMap.Gamma != gamma)
                {
                    PostProcessing.ToneMap.Gamma = gamma;

                    PostProcessing.Dirty = true;
                    MarkDirty();
                }

                // Bloom

                var enabled = _vizRootOptions.AttributeSet.GetValueOrDefault("iray_bloom_filtering", false);
                if (PostProcessing.Bloom.Enabled != enabled)
                {
                    PostProcessing.Bloom.Enabled = enabled;

                    PostProcessing.Dirty = true;
                    MarkDirty();
                }

                // The three bloom settings are scaled by fixed factors (an attribute of 2 gives an
                // intensity of 1.22). Their changes are always stored but only force a re-render
                // while bloom is enabled; turning bloom on marks dirty anyway, so the stored
                // values apply then.
                var intensity = _vizRootOptions.AttributeSet.GetValueOrDefault("iray_bloom_filtering_brightness_scale", 1f) * 0.61f;
                if (PostProcessing.Bloom.Intensity != intensity)
                {
                    PostProcessing.Bloom.Intensity = intensity;
                    PostProcessing.Dirty |= enabled;
                    MarkDirtyIf(enabled);
                }

                var radius = _vizRootOptions.AttributeSet.GetValueOrDefault("iray_bloom_filtering_radius", 1f) * 0.13f;
                if (PostProcessing.Bloom.Radius != radius)
                {
                    PostProcessing.Bloom.Radius = radius;
                    PostProcessing.Dirty |= enabled;
                    MarkDirtyIf(enabled);
                }

                var threshold = _vizRootOptions.AttributeSet.GetValueOrDefault("iray_bloom_filtering_threshold", 1f) * 1.22f;
                if (PostProcessing.Bloom.Threshold != threshold)
                {
                    PostProcessing.Bloom.Threshold = threshold;
                    PostProcessing.Dirty |= enabled;
                    MarkDirtyIf(enabled);
                }

                // Toonish Shadows

                var shadow = _vizRootOptions.AttributeSet.GetValueOrDefault("env_shadowIntensity", 0f);
                // Shadow intensity defaults to 0 when "env_shadowIntensity" is absent.
                if (PostProcessing.ShadowIntensity != shadow)
                {
                    PostProcessing.ShadowIntensity = shadow;

                    PostProcessing.Dirty = true;
                    MarkDirty();
                }

                // Reflections for catcher

                var reflections = _vizRootOptions.AttributeSet.GetValueOrDefault("env_reflectivity", 0f);
                // Reflectivity goes onto the ground catcher material rather than PostProcessing,
                // so only the state's Dirty flag is raised.
                if (_groundCatchersMaterial.GetReflectionWeight() != reflections)
                {
                    _groundCatchersMaterial.SetReflectionWeight(reflections);

                    MarkDirty();
                }

                // Denoiser

                var denoiserEnabled = _vizRootOptions.AttributeSet.GetValueOrDefault("post_denoiser_enabled", false);
                if (PostProcessing.Denoiser.Enabled != denoiserEnabled)
                {
                    PostProcessing.Denoiser.Enabled = denoiserEnabled;
                    PostProcessing.Dirty = true;
                    MarkDirty();
                }

                // With no attribute the start iteration is int.MaxValue; like bloom, a change only
                // forces a re-render while the denoiser is enabled.
                var denoiserStartIteration = _vizRootOptions.AttributeSet.GetValueOrDefault("post_denoiser_start_iteration", int.MaxValue);
                if (PostProcessing.Denoiser.StartIteration != denoiserStartIteration)
                {
                    PostProcessing.Denoiser.StartIteration = denoiserStartIteration;
                    PostProcessing.Dirty |= denoiserEnabled;
                    MarkDirtyIf(denoiserEnabled);
                }
            }
        }

        /// <summary>
        /// Declaring and modifying a group share one path.
        /// </summary>
        public void DeclareGroup(string groupName, Group group)
        {
            ModifyGroup(groupName, group);
        }

        /// <summary>
        /// Updates a group and attaches or detaches members by comparing the old and new member
        /// name lists. A new group attaches every listed member. Each attached or detached object
        /// gets its parent link set or cleared and is resynced.
        /// </summary>
        public void ModifyGroup(string groupName, Group vizUpdate)
        {
            List<string> toAttach;
            List<string> toDetach = new List<string>();

            if (_vizObjects.TryGetValue(groupName, out var vizGroup))
            {
                // Except is a set difference with duplicates collapsed; for example old [a, b] and
                // new [b, c] attach [c] and detach [a].
                toAttach = vizUpdate.Attached.Except(((VizGroup)vizGroup).Object.Attached).ToList();

                toDetach = ((VizGroup)vizGroup).Object.Attached.Except(vizUpdate.Attached).ToList();

                ((VizGroup)vizGroup).Update(vizUpdate);
            }
            else
            {
                vizGroup = new VizGroup(groupName, vizUpdate);
                _vizObjects.Add(groupName, vizGroup);

                toAttach = ((VizGroup)vizGroup).Object.Attached;
            }

            foreach (var vizObjectName in toAttach)
            {
                // Members not yet declared are skipped and stay out of the group's resolved
                // Attached map.
                if (_vizObjects.TryGetValue(vizObjectName, out var vizObject))
                {
                    ((VizGroup)vizGroup).Attached.Add(vizObjectName, vizObject);

                    vizObject.Parent = (VizGroup)vizGroup;

                    SyncVizObject(vizObject);
                }
            }

            foreach (var vizObjectName in toDetach)
            {
                if (_vizObjects.TryGetValue(vizObjectName, out var vizObject))
                {
                    ((VizGroup)vizGroup).Attached.Remove(vizObjectName);

                    vizObject.Parent = null;

                    SyncVizObject(vizObject);
                }
            }
        }

        /// <summary>
        /// Adds one already declared object to a declared group, updating both the group's name
        /// list and its resolved map; Dictionary.Add throws if the object is already in the map.
        /// Unknown names are ignored.
        /// </summary>
        public void GroupInstanceInsert(string groupName, string instance)
        {
            if (_vizObjects.TryGetValue(groupName, out var vizGroup))
            {
                if (_vizObjects.TryGetValue(instance, out var vizObject))
                {
                    var realVizGroup = (VizGroup)vizGroup;

                    realVizGroup.Object.Attached.Add(instance);
                    realVizGroup.Attached.Add(instance, vizObject);

                    vizObject.Parent = (VizGroup)vizGroup;

                    SyncVizObject(vizObject);
                }
            }
        }

        /// <summary>
        /// Reverse of GroupInstanceInsert: removes the object from both group lists, clears its
        /// parent and resyncs it as ungrouped.
        /// </summary>
        public void GroupInstanceDelete(string groupName, string instance)
        {
            if (_vizObjects.TryGetValue(groupName, out var vizGroup))
            {
                if (_vizObjects.TryGetValue(instance, out var vizObject))
                {
                    var realVizGroup = (VizGroup)vizGroup;

                    realVizGroup.Object.Attached.Remove(instance);
                    realVizGroup.Attached.Remove(instance);

                    vizObject.Parent = null;

                    SyncVizObject(vizObject);
                }
            }
        }

        /// <summary>
        /// Declaring and modifying an instance share one path.
        /// </summary>
        public void DeclareInstance(string instanceName, Instance instance)
        {
            ModifyInstance(instanceName, instance);
        }

        /// <summary>
        /// Updates an instance in place when it still points at the same target. Otherwise it
        /// deletes the instance and builds a new one for the new target. If the new target is not
        /// declared, no instance is created.
        /// </summary>
        public void ModifyInstance(string instanceName, Instance vizUpdate)
        {
            if (_vizObjects.TryGetValue(instanceName, out VizInstance vizInstance))
            {
                // Target names are compared as strings.
                if (vizInstance.Object.Attached == vizUpdate.Attached)
                {
                    vizInstance.Update(vizUpdate);
                    SyncVizInstance(vizInstance);
                    return;
                }

                Delete(instanceName);
            }

            if (_vizObjects.TryGetValue(vizUpdate.Attached, out var vizAttached))
            {
                // A new instance inherits the tessellation edge length of its target.
                vizInstance = new VizInstance(instanceName, vizUpdate, vizAttached)
                {
                    MaxEdgeLength = vizAttached.MaxEdgeLength
                };

                // Registering in the target's Instances map lets target changes reach this
                // instance and keeps the target alive on Delete.
                vizAttached.Instances.Add(instanceName, vizInstance);
                _vizObjects.Add(instanceName, vizInstance);

                SyncVizInstance(vizInstance);
            }
        }

        /// <summary>
        /// Merges new attributes into a Viz object first, or else into a shader graph of that name,
        /// then resyncs it; unknown names are ignored.
        /// </summary>
        public void ModifyAttributes(string attributeSetName, AttributeSet newAttributes)
        {
            if (_vizObjects.TryGetValue(attributeSetName, out var attributeInstance))
            {
                attributeInstance.AttributeSet.Update(newAttributes);

                SyncVizObject(attributeInstance);
            }
            else if (_vizShaderGraphs.TryGetValue(attributeSetName, out var attributeGraph))
            {
                attributeGraph.AttributeSet.Update(newAttributes);

                SyncVizShaderGraph(attributeGraph);
            }
        }

        /// <summary>
        /// Removes one attribute from a Viz object or shader graph and resyncs it, so the default
        /// value for that attribute takes effect.
        /// </summary>
        public void DeleteAttribute(string attributeSetName, string attribute)
        {
            if (_vizObjects.TryGetValue(attributeSetName, out var attributeInstance))
            {
                attributeInstance.AttributeSet.Attributes.Remove(attribute);

                SyncVizObject(attributeInstance);
            }
            else if (_vizShaderGraphs.TryGetValue(attributeSetName, out var attributeGraph))
            {
                attributeGraph.AttributeSet.Attributes.Remove(attribute);

                SyncVizShaderGraph(attributeGraph);
            }
        }

        /// <summary>
        /// Releases the shape of a mesh or instance. Its per-shape uber material copy and its
        /// cached area are dropped first. The state is marked dirty when DetachShape returns true.
        /// Nothing happens unless both the wrapper and the shape exist.
        /// </summary>
        private void DisposeShapeAndRemove(string objectName)
        {
            if (_vizObjects.TryGetValue(objectName, out var vizObject) &&
                _shapes.TryGetValue(objectName, out var shape))
            {
                if (TryGetMaterialOf(vizObject, out _, out var material) && material is RprMaterialBasedOnUber uber)
                {
                    uber.RemoveUniqueMaterialForShape(shape);
                }

                _shapes.Remove(objectName);
                _shapesAreas.Remove(shape);
                MarkDirtyIf(Scene.DetachShape(shape));
                shape.Dispose();
            }
        }

        /// <summary>
        /// Declaring a mesh uses the same rebuild path as modifying it.
        /// </summary>
        public void DeclareTriangleMesh(string meshName, TriangleMesh triangleMesh)
        {
            ModifyTriangleMesh(meshName, triangleMesh);
        }

        /// <summary>
        /// A UV change rebuilds the mesh the same way as a geometry change.
        /// </summary>
        public void ModifyMeshUVs(string meshName, TriangleMesh mesh)
        {
            ModifyTriangleMesh(meshName, mesh);
        }

        /// <summary>
        /// Replaces a mesh's geometry: every instance shape and the base shape are disposed, the
        /// wrapper is updated, and then the base shape and instance shapes are rebuilt.
        /// </summary>
        private void ModifyTriangleMesh(string meshName, TriangleMesh vizUpdate)
        {
            if (_vizObjects.TryGetValue(meshName, out var vizTriangleMesh))
            {
                // Instance shapes are disposed before the base shape they refer to, and are
                // rebuilt after it below.
                foreach (var instance in ((VizObject<TriangleMesh>)vizTriangleMesh).Instances.Keys)
                {
                    DisposeShapeAndRemove(instance);
                }

                DisposeShapeAndRemove(meshName);

                ((VizObject<TriangleMesh>)vizTriangleMesh).Update(vizUpdate);
            }
            else
            {
                vizTriangleMesh = new VizObject<TriangleMesh>(meshName, vizUpdate);
                _vizObjects.Add(meshName, vizTriangleMesh);
            }

            SyncVizTriangleMesh(vizTriangleMesh);
            SyncVizInstancesOf(vizTriangleMesh);
        }

        /// <summary>
        /// True when any of the tracked visibility flags is set; used to decide whether a material
        /// or decal change needs a re-render.
        /// </summary>
        private bool IsVisible(RprShapeBase shape)
        {
            return VisibilityFlags.Any(vf => shape.GetFlag(vf));
        }

        /// <summary>
        /// Applies visibility and primary-only visibility, and marks dirty only if one of the
        /// tracked flags actually changed. It also sets the contour-ignore flag for catcher shapes
        /// when contour rendering is supported.
        /// </summary>
        private void SetShapeVisibility(RprShapeBase shape, bool isShadowRefletionCatcher, bool enabled, bool firstHitVisibility)
        {
            var before = VisibilityFlags.ToDictionary(vf => vf, vf => shape.GetFlag(vf));

            shape.SetVisibility(enabled);
            // Primary-only visibility is set only on an enabled shape that should be seen by first
            // hits; disabling a shape clears it.
            shape.SetVisibilityFlag(ShapeInfo.VISIBILITY_PRIMARY_ONLY_FLAG, enabled && firstHitVisibility);

            var after = VisibilityFlags.ToDictionary(vf => vf, vf => shape.GetFlag(vf));

            if (VisibilityFlags.Any(vf => before[vf] != after[vf]))
            {
                MarkDirty();
            }

            if (SupportsContourRendering)
            {
                shape.SetContourIgnore(isShadowRefletionCatcher);
            }
        }

        /// <summary>
        /// Resolves the "material" reference of a mesh or instance. An empty or missing reference,
        /// or a call during disposal, returns false with both outputs null.
        /// </summary>
        private bool TryGetMaterialOf(VizObject vizObject, out VizMaterial vizMaterial, out RprMaterial material)
        {
            vizMaterial = null;
            material = null;

            if (!_disposing &&
                vizObject.AttributeSet.TryGetValue("material", out Ref materialRef) &&
                !string.IsNullOrEmpty(materialRef.Reference))
            {
                // A referenced but undeclared material is declared empty so the shape still gets
                // one; a later real declaration updates that same material in place.
                if (!_vizObjects.ContainsKey(materialRef.Reference))
                {
                    DeclareMaterial(materialRef.Reference, new MaterialData
                    {
                        Textures = new Dictionary<TextureChannel, TextureData>()
                    });
                }

                vizMaterial = (VizMaterial)_vizObjects[materialRef.Reference];
                material = _materials[materialRef.Reference];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Public lookup by material name that, unlike TryGetMaterialOf, never declares a
        /// placeholder.
        /// </summary>
        public bool TryGetMaterial(string name, out VizMaterial vizMaterial, out RprMaterial material)
        {
            vizMaterial = null;
            material = null;

            if (_vizObjects.TryGetValue(name, out var vizObject) &&
                _materials.TryGetValue(name, out material))
            {
                vizMaterial = (VizMaterial)vizObject;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets subdivision from the edge length and attaches the displacement node. The factor is
        /// 1 / maxEdgeLength truncated to an integer, for example 0.25 gives 4 and 0.3 gives 3. It
        /// is 0 when there is no displacement or the length is 0 or less.
        /// </summary>
        private void SyncDisplacement(RprShape shape, RprMaterialNode displacement, float maxEdgeLength)
        {
            var subdivFactor = (uint)((maxEdgeLength > 0 && displacement != null) ? 1 / maxEdgeLength : 0);

            // Boundary interpolation and crease weight are written alongside each factor change.
            if (SupportsSubdivision && shape.GetSubdivisionFactor() != subdivFactor)
            {
                shape.SetSubdivisionFactor(subdivFactor);
                shape.SetSubdivisionBoundaryInterop(SubdivBoundaryInteropType.EDGE_AND_CORNER);
                shape.SetSubdivisionCreaseWeight(100.0f);
            }

            if (SupportsDisplacementMaterial)
            {
                shape.SetDisplacementMaterial(displacement);
            }
        }

        /// <summary>
        /// Returns the world-space area of a shape, reusing the cached value while the scale is
        /// unchanged. Rotation and translation do not change area, so only scale is compared, and
        /// an absolute scale makes a mirrored scale match its positive form.
        /// </summary>
        private float GetShapeArea(VizObject vizTriangleMesh, RprShapeBase shapeBase)
        {
            var transform = shapeBase.GetTransform();
            Matrix4x4.Decompose(transform, out var scale, out var rotation, out var translation);
            scale = Vector3.Abs(scale);

            if (_shapesAreas.TryGetValue(shapeBase, out var area) &&
                Math.Abs(area.Scale.X - scale.X) < 0.0001f &&
                Math.Abs(area.Scale.Y - scale.Y) < 0.0001f &&
                Math.Abs(area.Scale.Z - scale.Z) < 0.0001f)
            {
                return area.Area;
            }

            // An instance has no geometry of its own, so the area is computed from its target mesh
            // under the instance's transform.
            if (vizTriangleMesh is VizInstance instance)
            {
                vizTriangleMesh = instance.Attached;
            }

            var vizTriangleMeshUntyped = (VizObject<TriangleMesh>)vizTriangleMesh;

            var shapeArea = vizTriangleMeshUntyped.CalculateArea(transform);

            _shapesAreas[shapeBase] = new ShapeArea(shapeArea, scale);

            return shapeArea;
        }

        /// <summary>
        /// Picks the material node for one shape. Non-uber materials use their shared node. Uber
        /// materials also use the shared node unless emission must be corrected for area or decals
        /// apply. In those cases a per-shape copy is used, either returned or blended with the
        /// decals.
        /// </summary>
        private RprMaterialNode PrepareMaterialForShape(VizObject vizTriangleMesh, RprShapeBase shapeBase, RprMaterial m, List<VizMaterial> decals)
        {
            if (m is not RprMaterialBasedOnUber uber)
            {
                return m.MaterialNode;
            }

            var emissiveAreaCorrect = m is RprDspbrMaterial dspbr && dspbr.DependsOnShapeArea;

            // Any per-shape copy left from an earlier sync is removed when it is no longer needed.
            if (!emissiveAreaCorrect && !decals.Any())
            {
                uber.RemoveUniqueMaterialForShape(shapeBase);
                return uber.MaterialNode;
            }

            var uniqueMaterial = uber.GetUniqueMaterialForShape(shapeBase);

            if (emissiveAreaCorrect)
            {
                // Emission is divided by surface area through a multiply node; for example an area
                // of 4 scales emission by 0.25.
                var areaScale = 1.0f / GetShapeArea(vizTriangleMesh, shapeBase);
                var scaledEmissionColor = uniqueMaterial.ChildrenNodes.Mul(areaScale, uber.MaterialNode.GetInput(MaterialInput.UBER_EMISSION_COLOR));
                uniqueMaterial.SetEmissionColor(scaledEmissionColor);
            }

            if (decals.Any())
            {
                // Each decal is blended over the result so far using its opacity, so later decals
                // in the list end up on top.
                if (MaterialNodesSupport.Blend)
                {
                    RprMaterialNode node = uniqueMaterial;

                    foreach (var decal in decals)
                    {
                        var material = (RprDecalMaterial)_materials[decal.Name];

                        node = material.MaterialNode.ChildrenNodes.Blend(node, material.MaterialNode, material.Opacity);
                    }

                    return node;
                }
                else
                {
                    // Without blend nodes, each decal's values for the listed uber inputs are
                    // blended into the per-shape copy one input at a time; inputs outside this
                    // list keep the copy's values.
                    var allowedInputs = new[]
                    {
                        MaterialInput.UBER_DIFFUSE_WEIGHT,
                        MaterialInput.UBER_DIFFUSE_COLOR,
                        MaterialInput.UBER_REFLECTION_COLOR,
                        MaterialInput.UBER_REFLECTION_WEIGHT,
                        MaterialInput.UBER_REFLECTION_ROUGHNESS,
                        MaterialInput.UBER_REFLECTION_ANISOTROPY,
                        MaterialInput.UBER_REFLECTION_ANISOTROPY_ROTATION,
                        MaterialInput.UBER_REFLECTION_IOR,
                        MaterialInput.UBER_REFLECTION_METALNESS,
                        MaterialInput.UBER_REFRACTION_COLOR,
                        MaterialInput.UBER_REFRACTION_WEIGHT,
                        MaterialInput.UBER_REFRACTION_ROUGHNESS,
                        MaterialInput.UBER_COATING_COLOR,
                        MaterialInput.UBER_COATING_WEIGHT,
                        MaterialInput.UBER_COATING_ROUGHNESS,
                        MaterialInput.UBER_COATING_IOR,
                        MaterialInput.UBER_COATING_METALNESS,
                        MaterialInput.UBER_EMISSION_COLOR,
                        MaterialInput.UBER_EMISSION_WEIGHT,
                        MaterialInput.UBER_TRANSPARENCY,
                    };

                    foreach (var decal in decals)
                    {
                        var material = (RprDecalMaterial)_materials[decal.Name];

                        foreach (var kv in material.MaterialNode.Inputs.Where(kv => allowedInputs.Contains(kv.Key)))
                        {
                            var blended = material.MaterialNode.ChildrenNodes.BlendValue(uniqueMaterial.Inputs[kv.Key], kv.Value, material.Opacity);
                            uniqueMaterial.SetInput(kv.Key, (RprValue)blended);
                        }
                    }
                }
            }

            return uniqueMaterial;
        }

        /// <summary>
        /// Assigns the material and displacement of one shape. It also keeps the material and decal
        /// back-links in step, so later material or decal changes reach this mesh. Catcher shapes
        /// always get the catcher material and skip the rest.
        /// </summary>
        private void SyncVizTriangleMeshMaterial(VizObject vizTriangleMesh, RprShapeBase shapeBase)
        {
            if ((shapeBase.GetFlag(ShapeInfo.SHADOW_CATCHER_FLAG) || shapeBase.GetFlag(ShapeInfo.REFLECTION_CATCHER_FLAG)))
            {
                shapeBase.SetMaterial(_groundCatchersMaterial.MaterialNode);
                return;
            }

            RprMaterialNode node;
            RprMaterialNode displacement;

            List<VizMaterial> decals = new List<VizMaterial>();

            if (TryGetMaterialOf(vizTriangleMesh, out var vizMaterial, out var material))
            {
                // Displacement only works on a full RprShape (see SyncDisplacement), so an
                // instance shape is replaced by a full copy. The method is re-entered through
                // SyncVizTriangleMesh and returns here because that call did the work.
                if (material.Displacement != null || vizTriangleMesh.MaxEdgeLength > 0)
                {
                    if (shapeBase is RprShapeInstance)
                    {
                        DisposeShapeAndRemove(vizTriangleMesh.Name);

                        SyncVizTriangleMesh(vizTriangleMesh, true);

                        return;
                    }
                }

                displacement = material.Displacement;

                // Decal names come from "decals" minus "disabled_decals". Each is followed from
                // the attachment instance to the decal instance, the decal and then the decal's
                // material, and every step uses an indexer, so every link must already be
                // declared.
                var disabledDecals = vizTriangleMesh.AttributeSet.GetValueOrDefault("disabled_decals", new string[0]);

                decals = vizTriangleMesh.AttributeSet.GetValueOrDefault("decals", new string[0])
                    .Where(d => !disabledDecals.Contains(d)).Select(d => (VizInstance)_vizObjects[d])
                    .Select(vizDecalAttach => (VizInstance)vizDecalAttach.Attached)
                    .Select(vizDecalInstance => (VizDecal)vizDecalInstance.Attached)
                    .Select(vizDecal => (VizMaterial)_vizObjects[vizDecal.AttributeSet.GetValueOrDefault("material", new Ref { Reference = string.Empty }).Reference])
                    .ToList();

                node = PrepareMaterialForShape(vizTriangleMesh, shapeBase, material, decals);
            }
            else
            {
                node = null;
                displacement = null;
                vizMaterial = null;
            }

            // A shape with no material gets a null node and no displacement.
            shapeBase.SetMaterial(node);

            if (shapeBase is RprShape vizShape)
            {
                SyncDisplacement(vizShape, displacement, vizTriangleMesh.MaxEdgeLength);
            }

            // The back-link is moved from the old material to the new one so SyncVizMaterial
            // reaches this mesh.
            if (vizTriangleMesh.Material != vizMaterial)
            {
                vizTriangleMesh.Material?.TriangleMeshes.Remove(vizTriangleMesh.Name);
                vizTriangleMesh.Material = vizMaterial;
                vizTriangleMesh.Material?.TriangleMeshes.Add(vizTriangleMesh.Name, vizTriangleMesh);

                MarkDirtyIf(IsVisible(shapeBase));
            }

            // The decal list is compared in order, and back-links are rebuilt only when it
            // differs.
            if (!vizTriangleMesh.DecalMaterials.SequenceEqual(decals))
            {
                foreach (var decal in vizTriangleMesh.DecalMaterials)
                {
                    decal.TriangleMeshes.Remove(vizTriangleMesh.Name);
                }

                vizTriangleMesh.DecalMaterials.Clear();
                vizTriangleMesh.DecalMaterials.AddRange(decals);

                foreach (var decal in vizTriangleMesh.DecalMaterials)
                {
                    decal.TriangleMeshes.Add(vizTriangleMesh.Name, vizTriangleMesh);
                }

                MarkDirtyIf(IsVisible(shapeBase));
            }
        }

        /// <summary>
        /// Creates the shape on first sight and then updates catcher flags, transform, motion
        /// transform, visibility and material, marking dirty only for visible changes. The flag
        /// makes an instance get a full RprShape instead of a shape instance.
        /// </summary>
        private void SyncVizTriangleMesh(VizObject vizObject, bool createShapeInstedOfShapeInstance = false)
        {
            vizObject.GetVisibilityAndTransformInVizGraph(out var visibilityTopAttached, out var visibility, out var motionBlurSupport, out var transform, out var motionTransform);
            uint motionTransformCount = (uint)(SupportsMotionBlur && motionBlurSupport ? 1 : 0);

            RprShapeBase rprShape;

            // New shapes are attached to the scene at once; whether they show depends on the
            // visibility set below.
            if (!_shapes.TryGetValue(vizObject.Name, out rprShape))
            {
                switch (vizObject)
                {
                    case VizObject<TriangleMesh> vizTriangleMesh:
                        rprShape = new RprShape(_context, vizTriangleMesh.Object);
                        break;

                    case VizInstance vizInstance:
                        if (createShapeInstedOfShapeInstance)
                        {
                            rprShape = new RprShape(_context, ((VizObject<TriangleMesh>)vizInstance.Attached).Object);
                        }
                        else
                        {
                            // A shape instance reuses the geometry of the base shape, which must
                            // already be in _shapes under the target mesh name.
                            rprShape = new RprShapeInstance(_context, (RprShape)_shapes[vizInstance.Object.Attached]);
                        }

                        break;
                }

                _shapes.Add(vizObject.Name, rprShape);

                Scene.AttachShape(rprShape);

                MarkDirtyIf(visibility);
            }

            // The "matte" attribute drives both catcher flags together.
            var isShadowRefletionCatcher = vizObject.AttributeSet.GetValueOrDefault("matte", false);

            if (rprShape.GetFlag(ShapeInfo.SHADOW_CATCHER_FLAG) != isShadowRefletionCatcher)
            {
                rprShape.SetShadowCatcher(isShadowRefletionCatcher);

                MarkDirtyIf(visibility);
            }

            if (rprShape.GetFlag(ShapeInfo.REFLECTION_CATCHER_FLAG) != isShadowRefletionCatcher)
            {
                rprShape.SetReflectionCatcher(isShadowRefletionCatcher);

                MarkDirtyIf(visibility);
            }

            if (rprShape.GetTransform() != transform)
            {
                rprShape.SetTransform(transform);

                MarkDirtyIf(visibility);
            }

            if (rprShape.GetMotionTransformCount() != motionTransformCount)
            {
                rprShape.SetMotionTransformCount(motionTransformCount);

                MarkDirtyIf(visibility);
            }

            if (SupportsMotionBlur && motionBlurSupport && !rprShape.GetMotionTransforms().SequenceEqual(new[] { motionTransform }))
            {
                rprShape.SetMotionTransform(motionTransform, 0);

                MarkDirtyIf(visibility);
            }

            // Visibility comes from the Viz graph; visibilityTopAttached decides first-hit
            // visibility.
            SetShapeVisibility(rprShape, isShadowRefletionCatcher, visibility, visibilityTopAttached);

            // Material sync runs last because it may dispose this shape and replace it.
            SyncVizTriangleMeshMaterial(vizObject, rprShape);
        }

        /// <summary>
        /// Resolves a backplate image, or a background colour, for an options object and rebuilds
        /// its Rpr image only when a parameter changed. For the root options it also pushes the
        /// result to the scene and to post processing.
        /// </summary>
        private void SyncBackgroundImage(VizOptions vizOptions)
        {
            // The cached backplate parameters are created lazily so the first comparison below
            // sees defaults.
            vizOptions.Backplate = vizOptions.Backplate ?? new VizBackplate();

            var fillBackground = vizOptions.AttributeSet.GetValueOrDefault("env_fillBackground", false);

            Image image = null;
            Color4F? color = null;
            float gamma = 0f;
            float aspectRatio = 0f;
            Rect2F tileInFull = new Rect2F(Vector2.Zero, Vector2.One);

            // A resolvable "env_backplate" image takes precedence over "iray_background_color".
            if (vizOptions.AttributeSet.TryGetValue("env_backplate", out Ref backplateRef) &&
                !string.IsNullOrEmpty(backplateRef.Reference) &&
                TryGetImage(backplateRef.Reference, out var tempImage))
            {
                image = tempImage;
                // LDR images get gamma 2.2, HDR images 1.
                gamma = tempImage.IsHDR ? 1f : 2.2f;

                // Unless the backplate should fill the background, the camera aspect is used; with
                // no root camera, or when filling, the image's own aspect is used.
                aspectRatio = !fillBackground && VizRootCamera != null ? (float)VizRootCamera.Aspect : (float)image.Resolution.X / image.Resolution.Y;

                // Example: a 1000 x 500 camera with tile BL (0, 0) and TR (499, 249) gives a
                // normalised crop from (0, 0) to (0.5, 0.5).
                if (VizRootCamera != null && (Tile.Width < VizRootCamera.ResolutionX || Tile.Height < VizRootCamera.ResolutionY))
                {
                    Vector2 tileBL = new Vector2((float)Tile.BL.X / VizRootCamera.ResolutionX, (float)Tile.BL.Y / VizRootCamera.ResolutionY);
                    Vector2 tileTR = new Vector2((Tile.TR.X + 1.0f) / VizRootCamera.ResolutionX, (Tile.TR.Y + 1.0f) / VizRootCamera.ResolutionY);

                    tileInFull = new Rect2F(tileBL, tileTR);
                }
            }
            else if (vizOptions.AttributeSet.TryGetValue("iray_background_color", out Color4F backgroundColor))
            {
                color = backgroundColor;
                gamma = 1f;
            }

            var needRecreateBackplateImage = false;

            // Comparing every parameter avoids rebuilding the Rpr image when nothing changed.
            if (vizOptions.Backplate.Image != image
                || vizOptions.Backplate.Tile != tileInFull
                || vizOptions.Backplate.AspectRatio != aspectRatio
                || vizOptions.Backplate.Gamma != gamma
                || color != vizOptions.Backplate.Color)
            {
                vizOptions.Backplate.Image = image;
                vizOptions.Backplate.Tile = tileInFull;
                vizOptions.Backplate.AspectRatio = aspectRatio;
                vizOptions.Backplate.Gamma = gamma;
                vizOptions.Backplate.Color = color;

                // A colour is turned into a 2 x 2 float RGBA image filled with that colour, so
                // colour and picture backplates share one path.
                if (color != null)
                {
                    image = new Image
                    {
                        HDRColorData = new float[4 * 4],
                        Resolution = new Int2(2, 2)
                    };

                    for (int i = 0; i < image.HDRColorData.Length; i += 4)
                    {
                        image.HDRColorData[i] = color.Value.R;
                        image.HDRColorData[i + 1] = color.Value.G;
                        image.HDRColorData[i + 2] = color.Value.B;
                        image.HDRColorData[i + 3] = color.Value.A;
                    }
                }

                needRecreateBackplateImage = true;
            }

            RprImage backplateImage;
            if (needRecreateBackplateImage)
            {
                // The old image is disposed before a new one is made; with neither image nor
                // colour the options end up with no backplate.
                if (_backplateImages.TryGetValue(vizOptions.Name, out backplateImage))
                {
                    backplateImage.Dispose();
                    backplateImage = null;

                    _backplateImages.Remove(vizOptions.Name);
                }

                if (image != null)
                {
                    backplateImage = _context.CreateRprImageForEnvironment(image, false, false, tileInFull, aspectRatio);
                    backplateImage.SetGamma(gamma);

                    _backplateImages.Add(vizOptions.Name, backplateImage);
                }
            }
            else
            {
                _backplateImages.TryGetValue(vizOptions.Name, out backplateImage);
            }

            Color4F? notRefractiveBackgroundColor = null;
            // When "refract_backplate" is false, the colour goes to post processing and the scene
            // gets no background image.
            if (vizOptions.Backplate.Color != null && !vizOptions.Object.GetValueOrDefault("refract_backplate", true))
            {
                notRefractiveBackgroundColor = vizOptions.Backplate.Color.Value;
                backplateImage = null;
            }

            // Non-root options only keep their cached image; only the root's image reaches the
            // scene.
            if (ReferenceEquals(_vizRootOptions, vizOptions))
            {
                if (_backgroundImage != backplateImage)
                {
                    Scene.SetBackgroundImage(backplateImage);

                    _backgroundImage = backplateImage;

                    MarkDirty();
                }

                if (PostProcessing.NotRefractiveBackgroundColor != notRefractiveBackgroundColor)
                {
                    PostProcessing.NotRefractiveBackgroundColor = notRefractiveBackgroundColor;
                    PostProcessing.Dirty = true;

                    MarkDirty();
                }
            }
        }

        /// <summary>
        /// Builds the environment image from "env_hdri" and hands it to the environment sphere when
        /// these are the root options.
        /// </summary>
        private void SyncEnvironmentImage(VizOptions vizOptions)
        {
            // The image is mapped spherically unless "env_flipImageX" is set.
            var spherical = !vizOptions.AttributeSet.GetValueOrDefault("env_flipImageX", false);

            var showBackground = false;

            Image image = null;

            var envGamma = 1.0f;

            // The attribute may hold a reference or a plain image name.
            if (vizOptions.AttributeSet.Attributes.TryGetValue("env_hdri", out var hdri))
            {
                var env_hdri_ref = hdri.Value as Ref;

                if (TryGetImage(env_hdri_ref != null ? env_hdri_ref.Reference : (string)hdri.Value, out image))
                {
                    envGamma = image.IsHDR ? 1.0f : 2.2f;
                    showBackground = true;
                }
            }

            RprImage environmentImage;
            // The Image object is compared by reference, so an unchanged image keeps its Rpr
            // image; redeclaring an image creates a new object and triggers a rebuild on the next
            // sync.
            if (!ReferenceEquals(vizOptions.EnvironmentImage, image))
            {
                if (_environmentImages.TryGetValue(vizOptions.Name, out environmentImage))
                {
                    environmentImage.Dispose();
                    environmentImage = null;

                    _environmentImages.Remove(vizOptions.Name);
                }

                vizOptions.EnvironmentImage = image;

                if (image != null)
                {
                    environmentImage = _context.CreateRprImageForEnvironment(image, showBackground, spherical, new Rect2F(Vector2.Zero, Vector2.One), 0);
                    environmentImage.SetGamma(envGamma);

                    _environmentImages.Add(vizOptions.Name, environmentImage);
                }
            }
            else
            {
                _environmentImages.TryGetValue(vizOptions.Name, out environmentImage);
            }

            // Only the root options reach the sphere, and only when the Rpr image object changed.
            if (ReferenceEquals(_vizRootOptions, vizOptions) && !ReferenceEquals(_environmentImage, environmentImage))
            {
                _environmentSphere.SetImage(environmentImage);
                _environmentImage = environmentImage;

                MarkDirty();
            }
        }

        /// <summary>
        /// Pushes brightness, rotation, dome radius, height and floor flattening to the environment
        /// sphere on every call, with no change test and without marking the state dirty.
        /// </summary>
        private void SyncEnvSphere(VizOptions vizOptions)
        {
            var brightness = vizOptions.AttributeSet.GetValueOrDefault("env_brightness", 1f);
            _environmentSphere.SetBrightness(brightness);

            var rotation = vizOptions.AttributeSet.GetValueOrDefault("env_rotation", 0f);
            _environmentSphere.SetRotation(rotation);

            var radius = vizOptions.AttributeSet.GetValueOrDefault("environment_dome_radius", 1f);
            _environmentSphere.SetRadiusAndFlattenFloorOffset(radius, FlattenFloorOffset);

            var height = vizOptions.AttributeSet.GetValueOrDefault("env_height", 1f);
            _environmentSphere.SetHeight(height);

            var flatten = vizOptions.AttributeSet.GetValueOrDefault("env_flatten", false);
            _environmentSphere.SetFlattenFloorVisibility(flatten);
        }

        /// <summary>
        /// Shows the ground catcher when "env_enableGroundShadow" is set, and sizes and offsets it
        /// from the dome radius. Direct visibility also needs a camera above the plane: a root
        /// camera at Y 0 or below, or "env_fadedGround", hides it from first hits.
        /// </summary>
        private void SyncGround(VizOptions vizOptions)
        {
            var isShadowCatcher = vizOptions.AttributeSet.GetValueOrDefault("env_enableGroundShadow", false);
            var firstHitVisibility = !vizOptions.AttributeSet.GetValueOrDefault("env_fadedGround", false) && RootCamera.GetPosition().Y > 0.0001f;

            SetShapeVisibility(_groundCatchersPlane, true, isShadowCatcher, firstHitVisibility);

            var radius = vizOptions.AttributeSet.GetValueOrDefault("environment_dome_radius", 1f);
            // Scale is applied before translation, so the small offset is not scaled; for example
            // a radius of 2 scales the plane by 40.
            var transform = Matrix4x4.CreateScale(20.0f * radius) * Matrix4x4.CreateTranslation(new Vector3(0, GroundCatchersOffset, 0));
            if (_groundCatchersPlane.GetTransform() != transform)
            {
                _groundCatchersPlane.SetTransform(transform);

                MarkDirty();
            }

            var reflectionRoughness = vizOptions.AttributeSet.GetValueOrDefault("env_GroundReflectionRoughness", 0f);
            if (_groundCatchersMaterial.GetReflectionRoughness() != reflectionRoughness)
            {
                _groundCatchersMaterial.SetReflectionRoughness(reflectionRoughness);

                MarkDirty();
            }
        }

        /// <summary>
        /// Syncs images for any options, and everything else only for the root options: post
        /// processing, environment sphere, ground, sample limit, ray depth and cutting planes.
        /// </summary>
        private void SyncVizOptions(VizOptions vizOptions)
        {
            SyncBackgroundImage(vizOptions);
            SyncEnvironmentImage(vizOptions);

            if (ReferenceEquals(_vizRootOptions, vizOptions))
            {
                SyncPostProcessing();
                SyncEnvSphere(vizOptions);
                SyncGround(vizOptions);

                LimitIterations = vizOptions.AttributeSet.GetValueOrDefault("progressive_rendering_max_samples", DefaultLimitIterations);

                // Ray depth defaults to 4 and is raised to at least 2; for example a depth of 1
                // becomes 2.
                var depth = Math.Max((uint)vizOptions.AttributeSet.GetValueOrDefault("depth", 4), 2);
                if (_context.GetMaxRecursion() != depth)
                {
                    _context.SetMaxRecursion(depth);
                    MarkDirty();
                }

                var cuttingPlanesBefore = CuttingPlanes;
                // Each section plane becomes (n, d) with n the normalised opposite of its normal
                // and d = -dot(origin, n). For example normal (0, 2, 0) through (0, 3, 0) gives
                // (0, -1, 0, 3).
                var cuttingPlanesAfter = (vizOptions.Object.SectionPlanes ?? new Options.SectionPlane[0]).Select(sp =>
                {
                    var n = Vector3.Normalize(-sp.Normal.ToSystemNumericsVector3());

                    return new Vector4(n.X, n.Y, n.Z, -Vector3.Dot(sp.Origin.ToSystemNumericsVector3(), n));
                }).ToList();

                // Slots beyond the new list are written as all zeros, so planes set earlier are
                // cleared. For example with 3 old planes and 1 new one, slot 0 gets the plane and
                // slots 1 and 2 get zeros.
                for (int i = 0; i < Math.Min(Math.Max(cuttingPlanesBefore.Count, cuttingPlanesAfter.Count), CuttingPlanesLimit); ++i)
                {
                    float a = 0, b = 0, c = 0, d = 0;

                    if (i < cuttingPlanesAfter.Count)
                    {
                        a = cuttingPlanesAfter[i].X;
                        b = cuttingPlanesAfter[i].Y;
                        c = cuttingPlanesAfter[i].Z;
                        d = cuttingPlanesAfter[i].W;
                    }

                    _context.SetCuttingPlane(i, a, b, c, d);
                }

                // The context is written on every call, but the stored list is replaced, and the
                // state marked dirty, only when the planes changed.
                if (!cuttingPlanesBefore.SequenceEqual(cuttingPlanesAfter))
                {
                    CuttingPlanes = cuttingPlanesAfter;
                    MarkDirty();
                }
            }
        }

        /// <summary>
        /// Declaring and modifying options share one path.
        /// </summary>
        public void DeclareOptions(string optionsName, Options options)
        {
            ModifyOptions(optionsName, options);
        }

        /// <summary>
        /// Updates or creates the options wrapper and resyncs it; whether it reaches the scene
        /// depends on it being the root options.
        /// </summary>
        public void ModifyOptions(string optionsName, Options vizUpdate)
        {
            if (_vizObjects.TryGetValue(optionsName, out var vizOptions))
            {
                ((VizOptions)vizOptions).Update(vizUpdate);
            }
            else
            {
                vizOptions = new VizOptions(optionsName, vizUpdate);
                _vizObjects.Add(optionsName, vizOptions);
            }

            SyncVizObject(vizOptions);
        }

        /// <summary>
        /// Sets the root camera's exposure from the root options' maximum shutter time divided by
        /// 0.06, for example 0.03 gives 0.5. It needs exposure support, a root camera and root
        /// options.
        /// </summary>
        private void SyncShutterTime()
        {
            if (SupportsCameraExposure && RootCamera != null && _vizRootOptions != null)
            {
                var cameraExposure = _vizRootOptions.MaxShutterTime / 0.06f;

                if (RootCamera.GetExposure() != cameraExposure)
                {
                    RootCamera.SetExposure(cameraExposure);

                    MarkDirty();
                }
            }
        }

        /// <summary>
        /// Stores both shutter times on the options; only the root options reapply exposure
        /// immediately.
        /// </summary>
        public void SetCameraShutterTime(string optionsName, float minTime, float maxTime)
        {
            if (_vizObjects.TryGetValue(optionsName, out var vizOptions))
            {
                ((VizOptions)vizOptions).MinShutterTime = minTime;
                ((VizOptions)vizOptions).MaxShutterTime = maxTime;

                if (ReferenceEquals(vizOptions, _vizRootOptions))
                {
                    SyncShutterTime();
                }
            }
        }

        /// <summary>
        /// Looks up an image in the shared VizImages cache.
        /// </summary>
        public static bool TryGetImage(string name, out Image image)
        {
            if (VizImages.TryGetValue(name, out image))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resyncs every object registered in the function's Refers map (decals add themselves in
        /// SyncVizDecal).
        /// </summary>
        private void SyncVizFunction(VizFunction vizFunction)
        {
            foreach (var vizObject in vizFunction.Refers.Values)
            {
                SyncVizObject(vizObject);
            }
        }

        /// <summary>
        /// Stores an image under its name for later lookup by backplate, environment and material
        /// code. An image carrying a "white_texture" attribute is replaced by a 2 x 2 opaque white
        /// RGBA image of 16 bytes.
        /// </summary>
        public void DeclareImage(string imageName, Image image)
        {
            if (((AttributeSet)image).Attributes.ContainsKey("white_texture"))
            {
                image = new Image
                {
                    LDRColorData = Enumerable.Repeat((byte)255, 4 * 4).ToArray(),
                    Resolution = new Int2(2, 2)
                };
            }

            // Objects already using the old image are not resynced here.
            VizImages[imageName] = image;
        }

        /// <summary>
        /// Declaring and modifying a shader function share one path.
        /// </summary>
        public void DeclareShader(string functionName, Function function)
        {
            ModifyShader(functionName, function);
        }

        /// <summary>
        /// Function names containing "texturelookup" that reference a texture only record lookup
        /// parameters keyed by texture name and return early; other functions become Viz functions
        /// whose dependants are resynced.
        /// </summary>
        public void ModifyShader(string functionName, Function vizUpdate)
        {
            if (functionName.Contains("texturelookup") &&
                vizUpdate.TryGetValue("texture", out Ref texture) &&
                !string.IsNullOrEmpty(texture.Reference))
            {
                if (!TextureLookups.TryGetValue(texture.Reference, out var lookup))
                {
                    lookup = new VizTextureLookup();
                    TextureLookups.Add(texture.Reference, lookup);
                }

                // Absent parameters are stored as null, so a later update clears values it no
                // longer sends.
                lookup.Factor = vizUpdate.GetValueOrDefault<float?>("factor", null);
                lookup.Offset = vizUpdate.GetValueOrDefault<float?>("offset", null);
                lookup.ColorScale = vizUpdate.GetValueOrDefault<Color3F?>("color_scale", null);
                lookup.ColorOffset = vizUpdate.GetValueOrDefault<Color3F?>("color_offset", null);
                return;
            }

            if (_vizObjects.TryGetValue(functionName, out var vizFunction))
            {
                ((VizFunction)vizFunction).Update(vizUpdate);
            }
            else
            {
                vizFunction = new VizFunction(functionName, vizUpdate);
                _vizObjects.Add(functionName, vizFunction);
            }

            SyncVizFunction((VizFunction)vizFunction);
        }

        /// <summary>
        /// Creates the render material on first sync, updates it from the material's textures, then
        /// resyncs every mesh using it; each of those meshes must have a shape in _shapes.
        /// </summary>
        private void SyncVizMaterial(VizMaterial vizMaterial)
        {
            if (!_materials.TryGetValue(vizMaterial.Name, out var material))
            {
                material = RprMaterial.Create(_context, this, vizMaterial);

                _materials.Add(vizMaterial.Name, material);
            }

            // Generic textures take precedence; otherwise channel-keyed textures are rekeyed by
            // the channel name, and with neither an empty map is used.
            var vizMaterialTextures = vizMaterial.Object.GenericTextures ?? vizMaterial.Object.Textures?.ToDictionary(kv => kv.Key.ToString(), kv => kv.Value) ?? new Dictionary<string, TextureData>();

            material.Update(vizMaterial, vizMaterialTextures);

            foreach (var kv in vizMaterial.TriangleMeshes)
            {
                var vizTriangleMesh = kv.Value;
                var shapeBase = _shapes[vizTriangleMesh.Name];

                MarkDirtyIf(IsVisible(shapeBase));

                SyncVizTriangleMeshMaterial(vizTriangleMesh, shapeBase);
            }
        }

        /// <summary>
        /// Declaring and modifying a material share one path.
        /// </summary>
        public void DeclareMaterial(string materialName, MaterialData material)
        {
            ModifyMaterial(materialName, material);
        }

        /// <summary>
        /// Updates or creates the material wrapper and resyncs it. On first declaration a cutout
        /// opacity is copied from a shader graph of the same name, with "cutout_opacity" preferred
        /// over "cutoutOpacity".
        /// </summary>
        public void ModifyMaterial(string materialName, MaterialData vizUpdate)
        {
            if (_vizObjects.TryGetValue(materialName, out var vizMaterial))
            {
                ((VizMaterial)vizMaterial).Update(vizUpdate);
            }
            else
            {
                vizMaterial = new VizMaterial(materialName, vizUpdate);
                _vizObjects.Add(materialName, vizMaterial);

                if (_vizShaderGraphs.TryGetValue(materialName, out var vizShaderGraph))
                {
                    var key = vizShaderGraph.AttributeSet.Attributes.ContainsKey("cutout_opacity") ? "cutout_opacity" : "cutoutOpacity";
                    if (vizShaderGraph.AttributeSet.TryGetValue(key, out float cutoutOpacity))
                    {
                        ((VizMaterial)vizMaterial).AttributeSet.AssignAttribute(key, cutoutOpacity);
                    }
                }
            }

            SyncVizMaterial((VizMaterial)vizMaterial);
        }

        /// <summary>
        /// Sets the tessellation edge length on a mesh and all its instances and resyncs their
        /// materials, which may turn instance shapes into full shapes (see
        /// SyncVizTriangleMeshMaterial). The mesh must already have a shape.
        /// </summary>
        public void ModifyTriangleMeshApprox(string meshName, float maxEdgeLength)
        {
            if (_vizObjects.TryGetValue(meshName, out var vizTriangleMesh))
            {
                ((VizObject<TriangleMesh>)vizTriangleMesh).MaxEdgeLength = maxEdgeLength;

                SyncVizTriangleMeshMaterial(((VizObject<TriangleMesh>)vizTriangleMesh), _shapes[meshName]);

                foreach (var instance in ((VizObject<TriangleMesh>)vizTriangleMesh).Instances.Values)
                {
                    instance.MaxEdgeLength = maxEdgeLength;

                    SyncVizTriangleMeshMaterial(instance, _shapes[instance.Name]);
                }
            }
        }

        /// <summary>
        /// Maps an image name to the most recently declared texture that uses it.
        /// </summary>
        public Dictionary<string, string> VizImagesToVizTextures { get; } = new Dictionary<string, string>();

        /// <summary>
        /// A later texture for the same image replaces the earlier mapping.
        /// </summary>
        public void DeclareTexture(string textureName, Texture vizTexture)
        {
            if (VizImagesToVizTextures.ContainsKey(vizTexture.Image))
            {
                VizImagesToVizTextures[vizTexture.Image] = textureName;
            }
            else
            {
                VizImagesToVizTextures.Add(vizTexture.Image, textureName);
            }
        }

        /// <summary>
        /// Texture lookup parameters keyed by texture name, filled by ModifyShader.
        /// </summary>
        public Dictionary<string, VizTextureLookup> TextureLookups { get; } = new Dictionary<string, VizTextureLookup>();

        /// <summary>
        /// Links a light to the shader graph named by its "material" attribute, then resyncs every
        /// instance of the light. That graph must already be declared, because the indexer throws
        /// KeyNotFoundException otherwise.
        /// </summary>
        private void SyncVizLight(VizLight vizLight)
        {
            var shaderGraphName = vizLight.AttributeSet.GetValueOrDefault("material", new Ref { Reference = string.Empty }).Reference;
            var shaderGraph = _vizShaderGraphs[shaderGraphName];

            // The back-link lets SyncVizShaderGraph reach this light when the graph changes.
            if (!ReferenceEquals(vizLight.ShaderGraph, shaderGraph))
            {
                vizLight.ShaderGraph?.Lights.Remove(vizLight.Name);
                vizLight.ShaderGraph = shaderGraph;
                vizLight.ShaderGraph?.Lights.Add(vizLight.Name, vizLight);
            }

            foreach (var vizInstance in vizLight.Instances.Values)
            {
                SyncVizLightInstance(vizLight, vizInstance);
            }
        }

        /// <summary>
        /// Removes a point-like light from the map and scene before disposing it, marking dirty
        /// only when DetachLight returns true.
        /// </summary>
        private void DisposeAndRemoveLight(string objectName)
        {
            if (_lights.TryGetValue(objectName, out var light))
            {
                _lights.Remove(objectName);
                MarkDirtyIf(Scene.DetachLight(light));
                light.Dispose();
            }
        }

        /// <summary>
        /// Same as DisposeAndRemoveLight for area lights, whose scene presence is their shape.
        /// </summary>
        private void DisposeAndRemoveAreaLight(string objectName)
        {
            if (_areaLights.TryGetValue(objectName, out var areaLight))
            {
                _areaLights.Remove(objectName);
                MarkDirtyIf(Scene.DetachShape(areaLight.Shape));
                areaLight.Dispose();
            }
        }

        /// <summary>
        /// Creates the render light for one light instance from its shape. Sphere lights become
        /// spot lights when a spread is set; rectangle, disk and cylinder become area lights; round
        /// lights become IES lights when a profile is present, and otherwise one of two types
        /// chosen by LightType.
        /// </summary>
        private void CreateLight(VizLight vizLight, VizInstance vizInstance, bool spread, bool isIesLight, out RprLight light, out RprAreaLight areaLight)
        {
            light = null;
            areaLight = null;

            switch (vizLight.Object.LightShape)
            {
                case Light.LightShapes.Sphere:
                    if (!spread)
                    {
                        areaLight = new RprSphereLight(_context);
                        _areaLights.Add(vizInstance.Name, areaLight);
                    }
                    else
                    {
                        light = new RprSpotLight(_context);
                        _lights.Add(vizInstance.Name, light);
                    }

                    break;
                case Light.LightShapes.Rectangle:
                    areaLight = new RprRectangleLight(_context);
                    _areaLights.Add(vizInstance.Name, areaLight);

                    break;
                case Light.LightShapes.Disk:
                    areaLight = new RprDiscLight(_context);
                    _areaLights.Add(vizInstance.Name, areaLight);

                    break;
                case Light.LightShapes.Cylinder:
                    areaLight = new RprCylinderLight(_context);
                    _areaLights.Add(vizInstance.Name, areaLight);

                    break;
                case Light.LightShapes.Round:
                {
                    if (isIesLight)
                    {
                        light = new RprIESLight(_context);
                        _lights.Add(vizInstance.Name, light);
                        break;
                    }

                    if (vizLight.Object.LightType == Light.LightTypes.Point)
                    {
                        light = new RprDirectionalLight(_context);
                        _lights.Add(vizInstance.Name, light);
                    }
                    else
                    {
                        light = new RprPointLight(_context);
                        _lights.Add(vizInstance.Name, light);
                    }

                    break;
                }
                default:
                    light = new RprPointLight(_context);
                    _lights.Add(vizInstance.Name, light);

                    break;
            }
        }

        /// <summary>
        /// Returns false for the listed shape and light type pairs, which keep the existing light;
        /// any other combination returns true and the caller disposes and rebuilds it.
        /// </summary>
        private bool NeedRecreate(VizLight vizLight, bool spread, bool isIesLight, RprLight light)
        {
            if (vizLight.Object.LightShape == Light.LightShapes.Round && isIesLight && light is RprIESLight)
            {
                return false;
            }

            if (vizLight.Object.LightShape == Light.LightShapes.Round &&
                vizLight.Object.LightType == Light.LightTypes.Point &&
                light is RprDirectionalLight)
            {
                return false;
            }

            if (vizLight.Object.LightShape == Light.LightShapes.Round && light is RprPointLight)
            {
                return false;
            }

            if (vizLight.Object.LightShape == Light.LightShapes.Sphere && spread && light is RprSpotLight)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Area-light counterpart: returns false when the existing area light still fits the shape,
        /// and for spheres only when no spread is set.
        /// </summary>
        private bool NeedRecreate(VizLight vizLight, bool spread, RprAreaLight areaLight)
        {
            if (vizLight.Object.LightShape == Light.LightShapes.Sphere && !spread && areaLight is RprSphereLight)
            {
                return false;
            }

            if (vizLight.Object.LightShape == Light.LightShapes.Rectangle && areaLight is RprRectangleLight)
            {
                return false;
            }

            if (vizLight.Object.LightShape == Light.LightShapes.Disk && areaLight is RprDiscLight)
            {
                return false;
            }

            if (vizLight.Object.LightShape == Light.LightShapes.Cylinder && areaLight is RprCylinderLight)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates, rebuilds or updates the render light for one light instance from its shader
        /// graph values (profile, colour, intensity, spread) and the light's size. Every write is
        /// compared first, and only visible changes mark the state dirty.
        /// </summary>
        private void SyncVizLightInstance(VizLight vizLight, VizInstance vizInstance)
        {
            var isIesLight = false;
            var iesData = string.Empty;

            var shaderGraphValue = vizLight.ShaderGraph;
            var iesProfileName = shaderGraphValue.AttributeSet.GetValueOrDefault("ies_profile", new Ref { Reference = string.Empty }).Reference;
            // A light is treated as IES only when its graph's "ies_profile" names a declared
            // profile that has data.
            if (_vizLightProfiles.TryGetValue(iesProfileName, out var iesProfile) && iesProfile.HasData)
            {
                isIesLight = true;
                iesData = iesProfile.Data;
            }

            var lightColor = shaderGraphValue.AttributeSet.GetValueOrDefault("light_color", Color3F.Black);
            var intensity = shaderGraphValue.AttributeSet.GetValueOrDefault("intensity", 0f);

            var areaSize = (float)vizLight.Object.AreaSize;
            // Spread is null when absent; its presence turns a sphere light into a spot light.
            var spread = shaderGraphValue.AttributeSet.GetValueOrDefault<float?>("spread", null);
            var size = new Vector2((float)vizLight.Object.x, (float)vizLight.Object.y);

            vizInstance.GetVisibilityAndTransformInVizGraph(out var visibilityTopAttached, out var visibility, out var motionBlurSupport, out var transform, out var motionTransform);

            RprAreaLight areaLight = null;

            if (_lights.TryGetValue(vizInstance.Name, out var light))
            {
                if (NeedRecreate(vizLight, spread != null, isIesLight, light))
                {
                    DisposeAndRemoveLight(vizInstance.Name);

                    // After the old light is disposed, the recursive call finds no entry and
                    // builds the right type.
                    SyncVizLightInstance(vizLight, vizInstance);

                    return;
                }
            }
            else if (_areaLights.TryGetValue(vizInstance.Name, out areaLight))
            {
                if (NeedRecreate(vizLight, spread != null, areaLight))
                {
                    DisposeAndRemoveAreaLight(vizInstance.Name);

                    SyncVizLightInstance(vizLight, vizInstance);

                    return;
                }
            }
            else
            {
                CreateLight(vizLight, vizInstance, spread != null, isIesLight, out light, out areaLight);
            }

            // Area lights are sized by scaling before the instance transform; for example a
            // rectangle with size (2, 1) gets scale (2, 1, 1).
            if (areaLight != null)
            {
                switch (areaLight)
                {
                    case RprSphereLight:
                        transform = Matrix4x4.CreateScale(areaSize, areaSize, areaSize) * transform;
                        break;

                    case RprRectangleLight:
                        transform = Matrix4x4.CreateScale(size.X, size.Y, 1.0f) * transform;
                        break;

                    case RprDiscLight:
                        transform = Matrix4x4.CreateScale(areaSize, areaSize, 1.0f) * transform;
                        break;

                    case RprCylinderLight:
                        transform = Matrix4x4.CreateScale(size.X * 2, areaSize, areaSize) * transform;
                        break;
                }

                // The "visible" attribute of the light, default true, sets primary-only
                // visibility.
                var visibilityPrimaryOnly = vizLight.AttributeSet.GetValueOrDefault("visible", true);
                if (areaLight.GetVisibilityPrimaryOnly() != visibilityPrimaryOnly)
                {
                    areaLight.SetVisibilityPrimaryOnly(visibilityPrimaryOnly);

                    MarkDirtyIf(visibility);
                }

                // Area lights get colour times intensity times 0.25; for example white at
                // intensity 8 gives (2, 2, 2).
                lightColor *= intensity * 0.25f;
                if (areaLight.GetEmissiveColor() != lightColor)
                {
                    areaLight.SetEmissiveColor(lightColor);

                    MarkDirtyIf(visibility);
                }

                if (areaLight.GetTransform() != transform)
                {
                    areaLight.SetTransform(transform);

                    MarkDirtyIf(visibility);
                }

                // Attach and detach follow visibility and mark dirty only when the call returns
                // true.
                if (visibility)
                {
                    MarkDirtyIf(Scene.AttachShape(areaLight.Shape));
                }
                else
                {
                    MarkDirtyIf(Scene.DetachShape(areaLight.Shape));
                }
            }

            if (light != null)
            {
                switch (light)
                {
                    case RprSpotLight vizRprSpotLight:
                        // Example: spread π/2 and areaSize 1 give angle π/4 and fraction 0.146.
                        // Intensity grows by 1 / 0.146 = 6.83, then halves to 3.41. The cone is
                        // inner 0.628 and outer π/2.
                        var angle = spread.Value / 2.0f;
                        var sphereArea = (float)Math.PI * areaSize * areaSize;
                        // coneSphereFraction is the fraction of the sphere covered by the cone:
                        // (1 − cos half-angle) / 2. For a 90° spread it is (1 − cos 45°) / 2, about
                        // 0.146.
                        var coneSphereFraction = 2.0f * (float)Math.PI * (1.0f - (float)Math.Cos(angle)) / (4.0f * (float)Math.PI);

                        intensity /= coneSphereFraction * ((float)Math.PI / sphereArea);
                        intensity /= areaSize + 1.0f;

                        var innerAngle = angle * 0.8f;
                        angle *= (areaSize + 1.0f);

                        vizRprSpotLight.GetConeShape(out float currentInnerAngle, out float currentOuterAngle);
                        if (currentInnerAngle != innerAngle || currentOuterAngle != angle)
                        {
                            vizRprSpotLight.SetConeShape(innerAngle, angle);

                            MarkDirtyIf(visibility);
                        }

                        break;

                    case RprIESLight vizRprIesLight:
                        // IES lights are turned by -90° about X before the instance transform, and
                        // the profile is rasterised at 1024 x 1024 on every sync, marking dirty
                        // each time when visible.
                        transform = Matrix4x4.CreateRotationX(-(float)Math.PI / 2) * transform;
                        vizRprIesLight.SetImageFromIESdata(iesData, 1024, 1024);
                        MarkDirtyIf(visibility);
                        break;
                }

                // Radiant power is colour times intensity, where intensity may have been adjusted
                // for a spot light above.
                lightColor *= intensity;

                if (light.GetRadiantPower3f() != lightColor)
                {
                    light.SetRadiantPower3f(lightColor);

                    MarkDirtyIf(visibility);
                }

                if (light.GetTransform() != transform)
                {
                    light.SetTransform(transform);

                    MarkDirtyIf(visibility);
                }

                if (visibility)
                {
                    MarkDirtyIf(Scene.AttachLight(light));
                }
                else
                {
                    MarkDirtyIf(Scene.DetachLight(light));
                }
            }
        }

        /// <summary>
        /// Declaring and modifying a light share one path.
        /// </summary>
        public void DeclareLight(string lightName, Light light)
        {
            ModifyLight(lightName, light);
        }

        /// <summary>
        /// Updates or creates the light wrapper and resyncs all its instances through SyncVizLight.
        /// </summary>
        public void ModifyLight(string lightName, Light vizUpdate)
        {
            if (_vizObjects.TryGetValue(lightName, out var vizLight))
            {
                ((VizLight)vizLight).Update(vizUpdate);
            }
            else
            {
                vizLight = new VizLight(lightName, vizUpdate);
                _vizObjects.Add(lightName, vizLight);
            }

            SyncVizLight((VizLight)vizLight);
        }

        /// <summary>
        /// Resyncs every light linked to the graph, so colour, intensity, spread or profile changes
        /// reach the render lights.
        /// </summary>
        private void SyncVizShaderGraph(VizShaderGraph vizShaderGraph)
        {
            foreach (var vizLight in vizShaderGraph.Lights.Values)
            {
                SyncVizLight(vizLight);
            }
        }

        public void DeclareShaderGraph(string graphName, ShaderGraph shaderGraph)
        {
            ModifyShaderGraph(graphName, shaderGraph);
        }

        /// <summary>
        /// Updates or creates the shader graph and resyncs its lights; graphs live outside
        /// _vizObjects.
        /// </summary>
        public void ModifyShaderGraph(string graphName, ShaderGraph vizUpdate)
        {
            if (_vizShaderGraphs.TryGetValue(graphName, out var vizShaderGraph))
            {
                vizShaderGraph.Update(vizUpdate);
            }
            else
            {
                vizShaderGraph = new VizShaderGraph(graphName, vizUpdate);
                _vizShaderGraphs.Add(graphName, vizShaderGraph);
            }

            SyncVizShaderGraph(vizShaderGraph);
        }

        /// <summary>
        /// Registers an IES profile for a shader graph and file. An identical repeat returns
        /// without work; a changed one replaces the old entry. The graph named by the profile is
        /// then resynced so its lights can pick the profile up.
        /// </summary>
        public void CreateLightProfile(string lightProfileName, string lightShaderName, string profileFilepath)
        {
            lightShaderName = lightShaderName ?? string.Empty;
            profileFilepath = profileFilepath ?? string.Empty;

            if (_vizLightProfiles.TryGetValue(lightProfileName, out var lightProfile))
            {
                if (lightProfile.ShaderGraphName != lightShaderName || lightProfile.Path != profileFilepath)
                {
                    _vizLightProfiles.Remove(lightProfileName);
                }
                else
                {
                    return;
                }
            }

            lightProfile = new VizLightProfile(lightProfileName, lightShaderName, profileFilepath);
            _vizLightProfiles.Add(lightProfileName, lightProfile);

            if (_vizShaderGraphs.TryGetValue(lightProfile.ShaderGraphName, out var vizShaderGraph))
            {
                SyncVizShaderGraph(vizShaderGraph);
            }
        }

        /// <summary>
        /// Links a decal to its projection and coordinate projection functions through their Refers
        /// maps, so function changes resync the decal, then resyncs the decal's instances.
        /// </summary>
        private void SyncVizDecal(VizDecal vizDecal)
        {
            _vizObjects.TryGetValue(vizDecal.Object.ProjectionReference, out var vizFunctionProjection);

            if (!ReferenceEquals(vizDecal.Projection, vizFunctionProjection))
            {
                vizDecal.Projection?.Refers.Remove(vizDecal.Name);
                vizDecal.Projection = (VizFunction)vizFunctionProjection;
                vizDecal.Projection?.Refers.Add(vizDecal.Name, vizDecal);
            }

            _vizObjects.TryGetValue(vizDecal.Object.CoordinateProjectionReference, out var vizFunctionCoordinateProjection);

            if (!ReferenceEquals(vizDecal.CoordinateProjection, vizFunctionCoordinateProjection))
            {
                vizDecal.CoordinateProjection?.Refers.Remove(vizDecal.Name);
                vizDecal.CoordinateProjection = (VizFunction)vizFunctionCoordinateProjection;
                vizDecal.CoordinateProjection?.Refers.Add(vizDecal.Name, vizDecal);
            }

            SyncVizInstancesOf(vizDecal);
        }

        private void SyncVizDecalInstance(VizDecal vizDecal, VizInstance vizInstance)
        {
            foreach (var vizDecalAttach in vizInstance.Instances.Values)
            {
                SyncVizDecalAttach(vizDecal, vizInstance);
            }
        }

        /// <summary>
        /// Updates the decal material's projection from the coordinate projection's type, the
        /// projection's local transform, the instance's root transform and the decal's upper Y
        /// bound. Nothing happens unless the decal's material is a decal material.
        /// </summary>
        private void SyncVizDecalAttach(VizDecal vizDecal, VizInstance vizInstance)
        {
            var projectionType = vizDecal.CoordinateProjection.AttributeSet.GetValueOrDefault("projection_type", ProjectionType.Undefined);
            var decalMaterialTarget = vizDecal.AttributeSet.GetValueOrDefault("material", new Ref { Reference = string.Empty }).Reference;

            if (_materials.TryGetValue(decalMaterialTarget, out var material) && material is RprDecalMaterial decalMaterial)
            {
                var transformLocal = vizDecal.Projection.AttributeSet.GetValueOrDefault("transform", Matrix44.Identity).ToSystemNumericsMatrix4x4();
                vizInstance.GetVisibilityAndTransformInVizGraph(out var visibilityTopAttached, out var visibility, out var motionBlurSupport, out var transformRoot, out var motionTransform);

                // Each projection type maps to one of three UV modes; an undefined or unknown type
                // gives null.
                var mappingType = projectionType switch
                {
                    ProjectionType.Planar => MaterialNodeUvtype.PROJECT,
                    ProjectionType.Spherical => MaterialNodeUvtype.SPHERICAL,
                    ProjectionType.Cylindrical => MaterialNodeUvtype.CYLINDICAL,
                    ProjectionType.LongLat => MaterialNodeUvtype.SPHERICAL,
                    ProjectionType.Cube => MaterialNodeUvtype.CYLINDICAL,
                    ProjectionType.Ball => MaterialNodeUvtype.SPHERICAL,
                    ProjectionType.Tube => MaterialNodeUvtype.CYLINDICAL,
                    ProjectionType.Disk => MaterialNodeUvtype.CYLINDICAL,
                    _ => (MaterialNodeUvtype?)null,
                };
                // UpdateProjection reports whether anything changed, which decides the re-render.
                MarkDirtyIf(decalMaterial.UpdateProjection(mappingType, transformLocal, transformRoot, vizDecal.Object.BoundsMax.Y));
            }
        }

        public void DeclareDecal(string decalName, Decal decal)
        {
            ModifyDecal(decalName, decal);
        }

        public void ModifyDecal(string decalName, Decal vizUpdate)
        {
            if (_vizObjects.TryGetValue(decalName, out var vizDecal))
            {
                ((VizDecal)vizDecal).Update(vizUpdate);
            }
            else
            {
                vizDecal = new VizDecal(decalName, vizUpdate);
                _vizObjects.Add(decalName, vizDecal);
            }

            SyncVizObject(vizDecal);
        }

        /// <summary>
        /// These calls are accepted but change no state.
        /// </summary>
        public void LoadMesh(string meshName, string filename) { }

        public void ModifyTriangleMeshDisplacability(string meshName, bool displacable) { }

        public void ModifyCameraWindow(string cameraName, Camera camera) { }

        public void SetBackplateFunction(string cameraName, string backplateFn) { }

        public void SetBackplateColor(string cameraName, float r, float g, float b, float a) { }

        public void Reshape(string cameraName, int width, int height) { }

        public void DeclareProjector(string projectorName, string instanceName, string coordinateTransformShaderName) { }

        public void CreateShaderConnection(string functionName, string targetFunction, string parameterLinked, string resultParameter) { }

        public void RemoveShaderConnection(string targetFunction, string parameterLinked) { }

        public void ProcessMDLDistiller(string materialInstanceName, int distillerTextureWidth, int distillerTextureHeight, ref MDLDistillerData mdlDistillerData) { }

        public void ExportToMI(string filename, string worldName, string cameraInstanceName, string optionsName) { }

        /// <summary>
        /// Deletes every declared object, disposes the remaining images, ground plane, catcher
        /// material and environment sphere, and disposes the scene last. _disposing is set first so
        /// the deletions do not declare placeholder materials.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _disposing = disposing;

            if (disposing)
            {
                // Keys are copied first because Delete removes entries from _vizObjects during the
                // loop.
                foreach (var objectName in new List<string>(_vizObjects.Keys))
                {
                    Delete(objectName);
                }

                foreach (var image in new[] { TextureImages.Values, _backplateImages.Values, _environmentImages.Values }.SelectMany(x => x))
                {
                    image.Dispose();
                }

                Scene.DetachShape(_groundCatchersPlane);
                _groundCatchersPlane.Dispose();
                _groundCatchersMaterial.Dispose();
                _environmentSphere.Dispose();

                Scene.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
