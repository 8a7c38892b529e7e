/*
 * Keeps a renderer scene in step with a stream of named scene edits. Meshes, instances, groups,
 * lights, materials, decals, shaders, shader graphs and options each live in a name-keyed
 * registry, and add, modify and delete calls find their target by name. Instances link the pieces
 * by resolving an attached name to a mesh (wrapped as a shape), a group, a camera, a light, a
 * decal or another instance. Cameras are kept one per render layer and rebuilt whenever the camera
 * kind or the context's layer count changes, with per-layer copies of the camera's instance for
 * stereo. Option and render-technique changes arrive as events from the shared context and fan out
 * to cut planes, environment, ground, cameras and materials. Material graphs come from a static
 * cache on the context type, and a distiller pass reads a simplified material back into flat PBR
 * values and textures.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Api;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    /// <summary>
    /// Owns the renderer's StellarScene and the per-scene registries built in the constructor.
    /// Images, textures, IES profiles, meshes and shaders are not held here; they are reached
    /// through static members of the context type.
    /// </summary>
    public class StellarVizScene : IDisposable
    {
        /// <summary>
        /// Used for logging scopes around uncached material graph creation, and handed to the
        /// shader graph registry when a graph is added.
        /// </summary>
        private readonly ILog _logger;
        /// <summary>
        /// Shared render context: it holds the per-layer render configs, options, stereo flag and
        /// layer count, and raises the two events this scene subscribes to.
        /// </summary>
        private readonly StellarVizContext _context;

        private readonly StellarVizCutPlanes _cutPlanes;
        private readonly StellarVizHdriLight _environment;
        private readonly StellarVizArtisticSkyLight _environmentSkyLight;
        private readonly StellarVizGround _ground;

        /// <summary>
        /// Last shutter interval requested through SetShutterTime. It is kept even while the
        /// denoiser technique suppresses it, so ContextPropertyChanged can restore it when the
        /// technique changes back.
        /// </summary>
        private (float OpenTime, float CloseTime) _shutterTimes;

        public StellarVizScene(StellarVizContext context, StellarRenderFlags renderFlags, StellarRenderConfigOptions options)
        {
            _context = context;

            StellarScene = new StellarScene(renderFlags, options);

            _logger = LogManager.GetLogger("Stellar");
            Lights = new StellarVizLights();
            Materials = new StellarVizMaterials();
            Decals = new StellarVizDecals();
            Instances = new StellarVizInstances();
            _cutPlanes = new StellarVizCutPlanes();
            Shapes = new StellarVizShapes();
            Groups = new StellarVizGroups();
            ShaderGraphs = new StellarVizShaderGraphs();

            // The sky light and HDRI light start from empty Light data and are given the shader
            // graph registry; their settings arrive later through UpdateOptions in ApplyOptions.
            _environmentSkyLight = new StellarVizArtisticSkyLight("environment_skylight", this, new Light(), ShaderGraphs);
            _environment = new StellarVizHdriLight("environment_light", this, new Light(), ShaderGraphs);
            _ground = new StellarVizGround("ground", this);
            _currentCameras = new List<IStellarVizCamera>();

            // Both handlers stay attached for the scene's whole life; Dispose(true) removes them
            // so the context stops calling into a disposed scene.
            _context.OptionsChanged += ApplyOptions;
            _context.PropertyChanged += ContextPropertyChanged;
        }

        /// <summary>
        /// Finalizer path: Dispose(false) touches no child objects and only marks the scene
        /// disposed.
        /// </summary>
        ~StellarVizScene()
        {
            Dispose(false);
        }

        /// <summary>
        /// SuppressFinalize follows the full dispose, so the finalizer does not run for a scene
        /// already released.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call returns at once. Only the explicit path disposes children, in this order:
        /// lights, shapes, cut planes, ground, environment lights, decals, materials, then every
        /// layer camera, with the StellarScene last.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
            {
                Lights?.Dispose();
                Shapes?.Dispose();
                _cutPlanes?.Dispose();
                _ground?.Dispose();
                _environment?.Dispose();
                _environmentSkyLight?.Dispose();
                Decals?.Dispose();
                Materials?.Dispose();
                // The camera list is emptied after disposal, so CurrentCamera returns null for
                // every layer afterwards.
                _currentCameras.ForEach(camera => camera?.Dispose());
                _currentCameras.Clear();
                StellarScene?.Dispose();

                _context.OptionsChanged -= ApplyOptions;
                _context.PropertyChanged -= ContextPropertyChanged;
            }

            IsDisposed = true;
        }

        /// <summary>
        /// These five registries are static members of the context type, not members of _context,
        /// so every scene sees the same images, textures, IES profiles, meshes and shaders.
        /// </summary>
        public StellarVizImages Images => StellarVizContext.Images;
        public StellarVizTextures Textures => StellarVizContext.Textures;
        public StellarVizIesProfiles Iesprofiles => StellarVizContext.Iesprofiles;
        public StellarVizMeshes Meshes => StellarVizContext.Meshes;
        public StellarVizShaders Shaders => StellarVizContext.Shaders;
        /// <summary>
        /// Live view of the context's accumulated options. ApplyOptions reads values from here,
        /// while its event argument carries only the names of the changed keys.
        /// </summary>
        public Options Options => _context.Options;

        public StellarVizShaderGraphs ShaderGraphs { get; }
        public StellarVizInstances Instances { get; }
        internal StellarVizDecals Decals { get; }
        internal StellarVizGroups Groups { get; }

        internal StellarVizLights Lights { get; }
        internal StellarVizMaterials Materials { get; }
        internal StellarVizShapes Shapes { get; }

        public bool IsDisposed { get; private set; }
        public StellarScene StellarScene { get; set; }
        /// <summary>
        /// Copied from the layer-0 camera by EvaluateOptixRequirements; it stays false until that
        /// method runs with a camera present.
        /// </summary>
        public bool MotionBlurEnabled { get; private set; }

        /// <summary>
        /// Returns null for any layer index outside the list (ElementAtOrDefault), so callers can
        /// probe layers that have no camera yet.
        /// </summary>
        public IStellarVizCamera CurrentCamera(int layerIndex)
        {
            return _currentCameras.ElementAtOrDefault(layerIndex);
        }

        /// <summary>
        /// Installs a camera for one layer and moves the old camera's links onto it. The old parent
        /// instance and layer 0's attributes are read before the list changes, because the swap
        /// would otherwise hide them. When EvaluateCameraTypeAndConstruct rebuilds layers 0, 1, …
        /// in order, layer 0 copies attributes from the camera it replaces, and each later layer
        /// copies them from the new layer-0 camera.
        /// </summary>
        public void SetCurrentCamera(int layerIndex, IStellarVizCamera iCamera)
        {
            var oldCameraParentInstance = CurrentCamera(layerIndex)?.ParentInstance;
            var oldFrozenCameraAttributes = CurrentCamera(layerIndex: 0)?.Attributes;

            // The layer's render config is created on first use from the camera handle; later
            // calls just point the existing config at the new camera.
            if (_context.StellarRenderConfig(layerIndex) == null)
                _context.SetStellarRenderConfig(layerIndex, StellarScene.CreateRenderConfig(iCamera.CameraHandle));
            else
                _context.StellarRenderConfig(layerIndex).SetCamera(iCamera.CameraHandle);

            // Captured before the list is overwritten, so the replaced camera can be disposed at
            // the very end, after its parent instance has moved to the new camera.
            var previousCamera = CurrentCamera(layerIndex);

            // Appends when the index is past the end, so layers are expected in ascending order
            // (0, 1, …); an existing slot is overwritten.
            if (layerIndex > _currentCameras.Count - 1)
                _currentCameras.Add(iCamera);
            else
                _currentCameras[layerIndex] = iCamera;

            // A layer whose old camera hung under an instance keeps that instance, which now
            // drives the new camera.
            if (oldCameraParentInstance != null)
            {
                oldCameraParentInstance.AttachedTransformable = _currentCameras[layerIndex];
            }
            else if (layerIndex > 0)
            {
                // A new layer above 0 with no instance of its own joins the stereo group that
                // AddInstance builds around the layer-0 camera. The group's parent instance
                // supplies the base name, and the layer copy is named base_layer, e.g. "cam" on
                // layer 1 gives "cam_1", matching the names AddInstance uses.
                var frozenCameraGroup = _currentCameras[0].ParentInstance?.ParentGroup;

                if (frozenCameraGroup != null)
                {
                    var referenceFrozenCameraInstance = frozenCameraGroup.ParentInstance;
                    // An instance that already has that name is reused, so repeated rebuilds do
                    // not add a second copy for the same layer; otherwise a fresh one is
                    // registered and added to the group.
                    if (Instances.Get(referenceFrozenCameraInstance.Name + $"_{layerIndex}") is not StellarVizInstance
                        duplicateFrozenCameraInstance)
                    {
                        duplicateFrozenCameraInstance = new StellarVizInstance(
                            referenceFrozenCameraInstance.Name + $"_{layerIndex}", new Instance());
                        Instances.AddInstance(duplicateFrozenCameraInstance);
                        frozenCameraGroup.AddInstance(duplicateFrozenCameraInstance);
                    }

                    var updatedLayeredCamera = _currentCameras[layerIndex];
                    // The copy points at the new camera both as its transformable and by attached
                    // name, so name lookups through the instance also reach this camera.
                    duplicateFrozenCameraInstance.AttachedTransformable = updatedLayeredCamera;
                    duplicateFrozenCameraInstance.ModifyInstance(new Instance { Attached = updatedLayeredCamera.Name});
                }
            }

            // Every attribute key of the captured camera is carried over, e.g. an env_backplate_fn
            // set earlier survives a camera rebuild.
            if (oldFrozenCameraAttributes != null)
            {
                _currentCameras[layerIndex].UpdateOptions(oldFrozenCameraAttributes,
                    oldFrozenCameraAttributes.Attributes.Keys.ToList());
            }

            // Disposed last, once nothing refers to it any more; null when the layer had no camera
            // before.
            previousCamera?.Dispose();
        }

        /// <summary>
        /// Sets the stereo flag before re-evaluating, so the evaluation sees the new setting.
        /// Re-evaluation uses layer 0's name and source camera data. If it rebuilds the cameras,
        /// they are already current; if it returns false, the existing stereo cameras refresh their
        /// stereo properties in place. With no cameras, only the flag changes.
        /// </summary>
        public void UpdateStereo(bool on)
        {
            _context.StereoEnabled = on;

            if (_currentCameras.Any())
            {
                if (!EvaluateCameraTypeAndConstruct(_currentCameras[0].Name, _currentCameras[0].VizCamera))
                {
                    _currentCameras
                        .OfType<IStereoCamera>()
                        .ForEach(currentCamera => currentCamera?.UpdateStereoProperties());
                }
            }
        }

        /// <summary>
        /// Add and update share one path, which builds a camera for every layer when needed;
        /// AddCamera ignores whether a rebuild happened.
        /// </summary>
        public void AddCamera(string cameraName, Camera camera)
        {
            EvaluateCameraTypeAndConstruct(cameraName, camera);
        }

        /// <summary>
        /// When no rebuild was needed, every layer camera takes the new data in place, each from
        /// the same Camera object.
        /// </summary>
        public void UpdateCamera(string cameraName, Camera camera)
        {
            if(!EvaluateCameraTypeAndConstruct(cameraName, camera))
            {
                _currentCameras.ForEach(currentCamera => currentCamera?.Update(camera));
            }
        }

        /// <summary>
        /// Sets the backplate function on every layer camera as a single-key attribute set, with
        /// only that key listed as changed.
        /// </summary>
        public void SetBackplateFunction(string cameraName, string functionName)
        {
            var attr = new AttributeSet();
            attr.AssignAttribute("env_backplate_fn", functionName);

            _currentCameras.ForEach(cam => cam.UpdateOptions(attr, new List<string>{"env_backplate_fn"}));
        }

        /// <summary>
        /// The interval is stored before the denoiser check so it can be restored later. Outside
        /// denoiser mode, each camera gets it, the Optix requirement is re-evaluated from the
        /// camera's motion-blur state, and every shape is notified that its world and motion
        /// transforms changed.
        /// </summary>
        public void SetShutterTime(float open, float close)
        {
            _shutterTimes = (open, close);
            if (_context.RenderTechnique == StellarRenderTechnique.Denoiser)
                return;

            _currentCameras.ForEach(currentCamera => currentCamera?.SetShutterTime(open, close));
            EvaluateOptixRequirements();
            Shapes.Items.ForEach(s => {
                s.WorldTransformChanged();
                s.MotionTransformsChanged();
                }
            );
        }

        /// <summary>
        /// Decides the camera kind and rebuilds every layer camera if the kind or the layer count
        /// differs, returning true only when it rebuilt. Post-processing data is copied to the
        /// context on every call, whether or not a rebuild follows.
        /// </summary>
        private bool EvaluateCameraTypeAndConstruct(string cameraName, Camera camera)
        {
            if (camera.PostProcessing != null)
            {
                // Gamma replaces the context value only when positive; 0 or a negative value keeps
                // the previous gamma.
                if (camera.PostProcessing.GammaCorrection > 0.0)
                    _context.GammaCorrection = camera.PostProcessing.GammaCorrection;

                _context.CameraPostProcessingData = camera.PostProcessing;
            }

            // Kind selection: orthographic if the flag is set. Otherwise a null
            // mip_lens_distortion_type or the value "none" gives perspective, and any other value
            // gives the spherical stereoscopic camera. E.g. with Orthographic false and a null
            // string, ?? true picks perspective.
            var cameraType = Common.Base.Types.CameraTypes.Orthographic;
            if (!camera.Orthographic)
                cameraType = (camera.GetString(
                            "mip_lens_distortion_type")
                        ?.Equals("none") ?? true)
                    ? Common.Base.Types.CameraTypes.Perspective
                    : Common.Base.Types.CameraTypes.SphericalStereoscopic;

            // A rebuild happens when there is no layer-0 camera, when its kind differs, or when
            // the camera count differs from the context's layer count. E.g. one perspective camera
            // with LayerCount 2 rebuilds both layers even though the kind matches.
            var currentCameraIsOfCameraType = CurrentCamera(0) != null && CurrentCamera(0).CameraType.Equals(cameraType);
            var cameraCount = _currentCameras.Count;

            if (!currentCameraIsOfCameraType
                || cameraCount != _context.LayerCount)
            {
                switch (cameraType)
                {
                    case Common.Base.Types.CameraTypes.Perspective:
                        // Each layer gets a new camera built from the same data and told its layer
                        // index.
                        for (int i = 0; i < _context.LayerCount; i++)
                        {
                            SetCurrentCamera(
                                i,
                                new StellarVizPerspectiveCamera(
                                    cameraName,
                                    _context,
                                    this,
                                    camera,
                                    i));
                        }
                        break;
                    case Common.Base.Types.CameraTypes.SphericalStereoscopic:
                        for (int i = 0; i < _context.LayerCount; i++)
                        {
                            SetCurrentCamera(i, new StellarViz360Camera(cameraName, _context, this, camera, i));
                        }
                        break;
                    // An orthographic camera has no eye offset, so every layer gets the same
                    // view.
                    case Common.Base.Types.CameraTypes.Orthographic:
                        for (int i = 0; i < _context.LayerCount; i++)
                        {
                            SetCurrentCamera(i, new StellarVizOrthoCamera(cameraName, _context, this, camera));
                        }
                        break;
                }

                // Drops cameras left over from a larger layer count. E.g. with 2 cameras and
                // LayerCount 1, layer 1's render config is removed, and its camera is detached
                // from its instance, disposed and taken out of the list.
                for (int i = _context.LayerCount; i < cameraCount; i++)
                {
                    _context.RemoveStellarRenderConfig(i);

                    var currCamera = CurrentCamera(i);
                    if (currCamera.ParentInstance != null)
                        currCamera.ParentInstance.AttachedTransformable = null;
                    currCamera.Dispose();
                    _currentCameras.Remove(currCamera);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the name from every registry that holds it, not only the first match, so one
        /// call can drop a shape together with the instance of the same name and more. Registries
        /// without the name are skipped, and the context option of that name is deleted at the end.
        /// </summary>
        public void Delete(string objectName)
        {
            var foundShape = Shapes.Get(objectName);
            if (foundShape != null)
            {
                foundShape.Dispose();
                Shapes.Remove(objectName);

                // The removed shape may have been the only one with motion transforms, so the
                // Optix requirement is computed again.
                EvaluateOptixRequirements();
            }

            var foundMesh = Meshes.Get(objectName);
            if (foundMesh != null)
            {
                foundMesh.Dispose();
                Meshes.Remove(objectName);
            }

            var foundInstance = Instances.Get(objectName);
            if (foundInstance != null)
            {
                foundInstance.Dispose();
                Instances.Remove(objectName);
            }

            var foundGroup = Groups.Get(objectName);
            if (foundGroup != null)
            {
                foundGroup.Dispose();
                Groups.Remove(objectName);
            }

            var foundMaterial = Materials.Get(objectName);
            if (foundMaterial != null)
            {
                foundMaterial.Dispose();
                Materials.Remove(objectName);
            }

            var foundDecal = Decals.Get(objectName);
            if (foundDecal != null)
            {
                foundDecal.Dispose();
                Decals.Remove(objectName);
            }

            var foundLight = Lights.Get(objectName);
            if (foundLight != null)
            {
                foundLight.Dispose();
                Lights.Remove(objectName);
            }

            // The graph's IES profile, if it names one, is removed with it, along with the shader
            // of the same name that AddShaderGraph registered alongside the graph.
            var foundShaderGraph = ShaderGraphs.Get(objectName);
            if (foundShaderGraph != null)
            {
                var iesProfileName = foundShaderGraph.GetString("ies_profile");
                if (iesProfileName != null)
                    Iesprofiles.Remove(iesProfileName);

                ShaderGraphs.Remove(objectName);
                Shaders.Remove(objectName);
            }

            if (Images.Has(objectName))
                Images.Remove(objectName);

            if (Iesprofiles.Has(objectName))
                Iesprofiles.Remove(objectName);

            var foundTexture = Textures.Get(objectName);
            if (foundTexture != null)
            {
                foundTexture.Dispose();
                Textures.Remove(objectName);
            }

            // Deleting the layer-0 camera's name drops every layer camera, since all layers are
            // built from one camera definition.
            if (CurrentCamera(0) != null && CurrentCamera(0).Name.Equals(objectName))
            {
                _currentCameras.ForEach(currentCamera => currentCamera?.Dispose());
                _currentCameras.Clear();
            }

            _context.DeleteOption(objectName);
        }

        /// <summary>
        /// Removes one attribute from the instance of that name, if there is one, and always from
        /// the context options.
        /// </summary>
        public void DeleteAttribute(string objectName, string attributeName)
        {
            var foundInstance = Instances.Get(objectName);
            foundInstance?.DeleteAttribute(attributeName);
            _context.DeleteOptionAttribute(objectName, attributeName);
        }

        /// <summary>
        /// A group name already present is ignored, including its attached list. For a new group,
        /// each attached name is linked only if that instance already exists; instances added later
        /// must be linked through AddInstanceToTransformGroup.
        /// </summary>
        public void AddTransformGroup(string groupName, Group group)
        {
            if (Groups.Has(groupName))
                return;

            Groups.AddGroup(new StellarVizGroup(groupName, group));
            group.Attached.ForEach(instanceName =>
            {
                AddInstanceToTransformGroup(groupName, instanceName);
            });
        }

        /// <summary>
        /// Does nothing when either name is unknown.
        /// </summary>
        public void AddInstanceToTransformGroup(string groupName, string instanceName)
        {
            var foundGroup = Groups.Get(groupName);
            var foundInstance = Instances.Get(instanceName);
            if (foundGroup != null && foundInstance != null)
            {
                foundGroup.AddInstance(foundInstance);
            }
        }

        /// <summary>
        /// The instance's parent group is saved first. When the instance is removed from some group
        /// other than its own, that saved group is set back as ParentGroup, so the instance keeps
        /// its real parent.
        /// </summary>
        public void DeleteInstanceFromGroup(string groupName, string instanceName)
        {
            var foundGroup = Groups.Get(groupName);
            var foundInstance = Instances.Get(instanceName);
            if (foundGroup != null && foundInstance != null)
            {
                var currentGroup = foundInstance.ParentGroup;

                foundGroup.RemoveInstance(foundInstance);

                if (currentGroup != foundGroup)
                    foundInstance.ParentGroup = currentGroup;
            }
        }

        /// <summary>
        /// Hands the group data and the instance registry to the group, which resolves instance
        /// names itself; an unknown group name is ignored.
        /// </summary>
        public void ModifyGroup(string groupName, Group group)
        {
            var foundGroup = Groups.Get(groupName);
            foundGroup?.ModifyInstances(group, Instances);
        }

        /// <summary>
        /// Registers a new instance and resolves its attached name, trying in this order: a mesh
        /// (wrapped in a new shape), a group, the layer-0 camera, a light, a decal, then an
        /// instance that has no parent yet. If none matches, the instance has no transformable. A
        /// name already registered is ignored.
        /// </summary>
        public void AddInstance(string instanceName, Instance instance)
        {
            if (Instances.Has(instanceName))
                return;

            var newInstance = new StellarVizInstance(instanceName, instance);
            Instances.AddInstance(newInstance);

            IWorldTransformable targetObject = null;
            if (Meshes.Get(newInstance.AttachedName) is { } attachedMeshFound)
            {
                // The shape takes the instance's name, not the mesh's, which is why
                // DeclareProjector and GetSceneItemByName find shapes by instance name.
                targetObject = new StellarVizShape(newInstance.Name, this, attachedMeshFound);
                Shapes.AddShape((StellarVizShape) targetObject);
            }
            else if (Groups.Get(newInstance.AttachedName) is { } attachedGroupFound)
            {
                targetObject = attachedGroupFound;
            }
            else if (CurrentCamera(0) != null && CurrentCamera(0).Name.Equals(newInstance.AttachedName))
            {
                targetObject = CurrentCamera(0);
                // For a stereo camera the instance drives a new group named after the camera. The
                // group holds one copy per layer, named instance_layer (e.g. "view_0", "view_1"),
                // each attached to that layer's camera, so the original instance moves the group
                // rather than a single camera.
                if (targetObject is IStereoCamera)
                {
                    var stereoCameraGroup = new StellarVizGroup(newInstance.AttachedName, new Group());
                    Groups.AddGroup(stereoCameraGroup);

                    for (int i = 0; i < _currentCameras.Count; i++)
                    {
                        var currCamera = CurrentCamera(i);

                        var cameraInstance = new StellarVizInstance(instanceName + $"_{i}", instance)
                        {
                            AttachedTransformable = currCamera
                        };
                        cameraInstance.ModifyInstance(new Instance { Attached = currCamera.Name});

                        Instances.AddInstance(cameraInstance);
                        stereoCameraGroup.AddInstance(cameraInstance);
                    }

                    targetObject = stereoCameraGroup;
                }
            }
            else if (Lights.Get(newInstance.AttachedName) is { } attachedLightFound)
            {
                targetObject = attachedLightFound;
            }
            else if (Decals.Get(newInstance.AttachedName) is { } attachedDecalFound)
            {
                targetObject = attachedDecalFound;
            }
            else if (Instances.Get(newInstance.AttachedName) is { } attachedInstanceFound && attachedInstanceFound.ParentInstance == null)
            {
                // Only an instance without a parent instance can be taken here, so an instance is
                // not given a second parent this way.
                targetObject = attachedInstanceFound;
            }

            newInstance.AttachedTransformable = targetObject;
        }

        /// <summary>
        /// An unknown name is ignored; otherwise the new transform replaces the old one.
        /// </summary>
        public void SetInstanceTransform(string instanceName, InstanceTransform transform)
        {
            var findInstance = Instances.Get(instanceName);
            if (findInstance != null)
            {
                findInstance.InstanceTransform = transform;
            }
        }

        /// <summary>
        /// After the instance data changes, a shape attached to it is refreshed from the mesh its
        /// attached name now points to; if that name has no mesh, the shape is left as it is.
        /// </summary>
        public void ModifyInstance(string instanceName, Instance instance)
        {
            var foundInstance = Instances.Get(instanceName);
            if (foundInstance != null)
            {
                foundInstance.ModifyInstance(instance);

                if (foundInstance.AttachedTransformable is StellarVizShape shape)
                {
                    var foundMesh = Meshes.Get(foundInstance.AttachedName);
                    if (foundMesh != null)
                    {
                        shape.Modify(foundMesh);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the same attributes to the instance, shader graph and material of that name where
        /// each exists, key by key for the shader graph, and always to the context options.
        /// </summary>
        public void ModifyAttributes(string objectName, AttributeSet attributes)
        {
            var foundInstance = Instances.Get(objectName);
            if (foundInstance != null)
            {
                foundInstance.ModifyAttributes(attributes);
            }

            var shaderGraph = ShaderGraphs.Get(objectName);
            if (shaderGraph != null)
            {
                foreach (var attr in attributes.Attributes.Keys)
                {
                    shaderGraph.AssignAttribute(attr, attributes.Attributes[attr].Value);    
                }
            }

            var material = Materials.Get(objectName);
            if (material != null)
            {
                material.ModifyAttributes(attributes);
            }

            _context.ModifyOptions(objectName, attributes);
        }

        /// <summary>
        /// Replaces any light of the same name. The old one is disposed and removed, a new one is
        /// built from the light data, and the instance that held the old light is pointed at the
        /// new one.
        /// </summary>
        public void AddLight(string name, Light lightData)
        {
            StellarVizInstance parentInstanceToReattach = null;

            var foundLight = Lights.Get(name);
            if (foundLight != null)
            {
                parentInstanceToReattach = foundLight.ParentInstance;
                foundLight.Dispose();
                Lights.Remove(name);
            }

            var lightToBeAdded = Lights.CreateLightFromLightData(name, _context, lightData, ShaderGraphs);
            Lights.AddLight(lightToBeAdded);

            if (parentInstanceToReattach != null)
            {
                parentInstanceToReattach.AttachedTransformable = lightToBeAdded;
            }
        }

        /// <summary>
        /// Acts only on an existing light. Delete clears the name from every registry and from the
        /// context options, which removes the light too, so AddLight finds nothing to replace; the
        /// parent instance saved here is what reattaches the rebuilt light.
        /// </summary>
        public void UpdateLight(string name, Light lightData)
        {
            var foundLight = Lights.Get(name);
            if (foundLight != null)
            {
                var parentInstanceToReattach = foundLight.ParentInstance;
                Delete(name);

                AddLight(name, lightData);
                if (parentInstanceToReattach != null)
                    parentInstanceToReattach.AttachedTransformable = Lights.Get(name);
            }
        }

        /// <summary>
        /// Graphs are cached by full MDL path in a static cache on the context type, shared by all
        /// scenes. Only a cache miss creates a graph, inside a logging scope named for the uncached
        /// case.
        /// </summary>
        public StellarMaterialGraph CreateMaterialGraph(string mdlPath)
        {
            if (StellarVizContext.MaterialGraphCache.ContainsKey(mdlPath))
            {
                return StellarVizContext.MaterialGraphCache[mdlPath];
            }
            using (_logger.Scope("Uncached MaterialGraph"))
            {
                var materialGraph = StellarScene.CreateMaterialGraph(mdlPath);
                StellarVizContext.MaterialGraphCache.Add(mdlPath, materialGraph);
                return materialGraph;
            }
        }

        /// <summary>
        /// Looks for any cached key containing ::module::entry; with no entry the pattern becomes
        /// ::module::, so "pbr" matches a key such as "::pbr::metal". A hit is returned at once
        /// unless module info was given and the cached graph has none recorded, in which case the
        /// whole module is created again.
        /// </summary>
        public StellarMaterialGraph CreateMaterialGraphs(string mdlModuleName, string moduleEntry = null, IMdlModuleInfo moduleInfo = null, Dictionary<string, StellarTexture> textureResources = null)
        {
            var existingMdlInCache = StellarVizContext.MaterialGraphCache.Keys.FirstOrDefault(k =>
                k.Contains("::" + mdlModuleName + "::" + moduleEntry));

            if (!string.IsNullOrEmpty(existingMdlInCache))
            {
                if (moduleInfo == null)
                {
                    return StellarVizContext.MaterialGraphCache[existingMdlInCache];
                }

                if (StellarVizContext.MdlEntryToModuleInfo.ContainsKey(StellarVizContext.MaterialGraphCache[existingMdlInCache]))
                {
                    return StellarVizContext.MaterialGraphCache[existingMdlInCache];
                }
            }
            using (_logger.Scope("Uncached MaterialGraphs"))
            {
                // Creating the module yields every graph it declares. Each graph is stored in the
                // cache under its key, overwriting any existing entry, and is mapped to the module
                // info when that was given.
                var materialGraphs = StellarScene.CreateMaterialGraphs("::" + mdlModuleName, StellarVizContext.ShaderPaths, moduleInfo, textureResources);

                foreach (var key in materialGraphs.Keys)
                {
                    StellarVizContext.MaterialGraphCache[key] = materialGraphs[key];

                    if (moduleInfo != null)
                        StellarVizContext.MdlEntryToModuleInfo.Add(materialGraphs[key], moduleInfo);
                }

                // The graph of the entry asked for; with no entry, a graph of the module.
                return materialGraphs.First(kv => kv.Key.Contains("::" + mdlModuleName + "::" + moduleEntry)).Value;
            }
        }

        /// <summary>
        /// Update-or-create: an existing material of that name takes the new data; otherwise a new
        /// material is built from it.
        /// </summary>
        public void AddMaterial(string materialName, Material material)
        {
            var foundMaterial = Materials.Get(materialName);
            if (foundMaterial != null)
            {
                foundMaterial.Update(material);
            }
            else
            {
                Materials.AddMaterial(StellarVizMaterial.CreateMaterial(materialName, _context, material));
            }
        }

        /// <summary>
        /// Reads the material name and matte settings from the instance, and returns null for an
        /// empty or missing name. With create false this is only a lookup and can return null. A
        /// new material is a shadow catcher using the instance's matte intensity, reflectivity and
        /// roughness when matte is set, and a material with no data otherwise; either kind is
        /// registered under the name.
        /// </summary>
        public StellarVizMaterial GetOrCreateMaterial(Instance instance, bool create = true)
        {
            var materialName = instance.GetString("material");
            var matte = instance.GetBool("matte");
            var matteShadowIntensity = instance.GetFloat("matte_shadow_intensity");
            var matteReflectivity = instance.GetFloat("matte_reflectivity");
            var matteRoughness = instance.GetFloat("matte_roughness");

            if (string.IsNullOrEmpty(materialName))
            {
                return null;
            }

            var foundMaterial = Materials.Get(materialName);
            if (foundMaterial == null && create)
            {
                foundMaterial = matte
                    ? new StellarVizShadowCatcherMaterial(materialName, this, null,
                        matteShadowIntensity, matteReflectivity, matteRoughness)
                    : StellarVizMaterial.CreateMaterial(materialName, _context, null);
                Materials.AddMaterial(foundMaterial);
            }

            return foundMaterial;
        }

        /// <summary>
        /// Delegates to the material type, passing this scene.
        /// </summary>
        public IMdlModuleInfo ImportMdlModule(string moduleName, bool isAxf)
        {
            return StellarVizMaterial.CreateMdlModule(this, moduleName, isAxf);
        }

        /// <summary>
        /// Each decal is built with the shader and material registries.
        /// </summary>
        public void AddDecal(string decalName, Decal decal)
        {
            Decals.AddDecal(new StellarVizDecal(decalName, this, decal, Shaders, Materials));
        }

        public void ModifyDecal(string decalName, Decal decal)
        {
            Decals.Get(decalName).Modify(decal);
        }

        public void AddImage(string name, Image image)
        {
            Images.Add(name, image);
        }

        /// <summary>
        /// Replaces any profile of the same name with the new path.
        /// </summary>
        public void AddIesProfile(string name, string path)
        {
            if (Iesprofiles.Has(name))
            {
                Iesprofiles.Remove(name);
            }
            Iesprofiles.Add(name, path);
        }

        /// <summary>
        /// A duplicate mesh name is ignored; changes to an existing mesh go through ModifyMesh.
        /// </summary>
        public void AddMesh(string meshName, TriangleMesh meshData)
        {
            if (Meshes.Has(meshName))
                return;

            var newMesh = new StellarVizMesh(meshName, meshData);
            Meshes.AddMesh(newMesh);
        }

        public void ModifyMesh(string meshName, TriangleMesh meshData)
        {
            var foundMesh = Meshes.Get(meshName);
            foundMesh?.ModifyMesh(meshData);
        }

        /// <summary>
        /// Stores a new maximum edge length on the mesh; an unknown name is ignored.
        /// </summary>
        public void ModifyEdgeLength(string meshName, float maxEdgeLength)
        {
            var foundMesh = Meshes.Get(meshName);

            if (foundMesh != null)
            {
                foundMesh.MaxEdgeLength = maxEdgeLength;
            }
        }

        /// <summary>
        /// Shapes are keyed by instance name, so the projector shader goes to the shape of that
        /// instance; nothing happens unless both the shape and the shader exist.
        /// </summary>
        public void DeclareProjector(string projectorName, string instanceName, string coordinateTransformShaderName)
        {
            var foundShape = Shapes.Get(instanceName);

            if (foundShape != null)
            {
                var transformShader = Shaders.Get(coordinateTransformShaderName);
                if (transformShader != null)
                {
                    foundShape.AssignProjectorShader(transformShader);
                }
            }
        }

        /// <summary>
        /// Removes only the mesh, unlike Delete, which clears the name from every registry.
        /// </summary>
        public void DeleteMesh(string meshName)
        {
            var foundMesh = Meshes.Get(meshName);
            if (foundMesh != null)
            {
                foundMesh.Dispose();
                Meshes.Remove(meshName);
            }
        }

        /// <summary>
        /// Update-or-create by function name.
        /// </summary>
        public void AddShader(string functionName, Function function)
        {
            if (Shaders.Has(functionName))
            {
                Shaders.Get(functionName).Update(function);
                return;
            }
            
            Shaders.AddShader(new StellarVizShader(functionName, function));
        }

        /// <summary>
        /// An unknown name is ignored.
        /// </summary>
        public void ModifyShader(string functionName, Function function)
        {
            var foundShader = Shaders.Get(functionName);

            if (foundShader == null)
            {
                return;
            }

            foundShader.Update(function);
        }

        /// <summary>
        /// Connects the shader named functionName to targetFunction, passing both parameter names;
        /// nothing happens unless both shaders exist.
        /// </summary>
        public void AddShaderConnection(string functionName, string targetFunction, string parameterLinked, string resultParameter)
        {
            var foundTargetFunction = Shaders.Get(targetFunction);

            if (foundTargetFunction != null)
            {
                var linkFunction = Shaders.Get(functionName);
                if (linkFunction != null)
                {
                    foundTargetFunction.AddShaderConnection(linkFunction, parameterLinked, resultParameter);
                }
            }
        }

        public void RemoveShaderConnection(string targetFunction, string parameterLinked)
        {
            var foundTargetFunction = Shaders.Get(targetFunction);

            if (foundTargetFunction != null)
            {
                foundTargetFunction.RemoveShaderConnection(parameterLinked);
            }
        }

        /// <summary>
        /// A new graph also gets a shader of the same name with an empty Function, so name lookups
        /// in the shader registry find it; Delete removes both. An existing graph is updated
        /// instead.
        /// </summary>
        public void AddShaderGraph(string name, ShaderGraph shaderGraph)
        {
            if (ShaderGraphs.Has(name))
            {
                ShaderGraphs.Update(name, shaderGraph);
                return;
            }

            ShaderGraphs.Add(name, shaderGraph, _logger);
            Shaders.AddShader(new StellarVizShader(name, new Function()));
        }

        /// <summary>
        /// Copies each attribute value onto an already registered graph; unlike AddShaderGraph, it
        /// never creates one.
        /// </summary>
        public void UpdateShaderGraph(string name, ShaderGraph shaderGraph)
        {
            var foundShader = ShaderGraphs.Get(name);
            if (foundShader != null)
            {
                foreach (var attr in shaderGraph.Attributes.Keys)
                {
                    foundShader.AssignAttribute(attr, shaderGraph.Attributes[attr].Value);
                }
            }
        }

        /// <summary>
        /// Distills a material's shader graph into flat PBR values written into distillerData. AxF
        /// materials go through their mapped AxF file and others through the cached MDL module.
        /// When no distilled material results, distillerData is left unchanged.
        /// </summary>
        public void ProcessDistiller(string materialName, int distillerTextureWidth, int distillerTextureHeight, ref MDLDistillerData distillerData)
        {
            var materialShaderGraph = ShaderGraphs.Get(materialName);
            // Every occurrence of "mdl" is removed from the declaration before the AxF test and
            // the module split.
            var materialDecl = materialShaderGraph.ShaderGraphDecl.Replace("mdl", "");

            StellarMaterial renderIrayMaterial = null;
            if (materialDecl.Contains("axf"))
            {
                // The source file name loses its "${shader}/" prefix and ".axf" suffix to form the
                // key into the shader-to-AxF map; an unmapped name leaves the material null.
                var shaderFileName = materialShaderGraph.DeclSourceFile.Replace("${shader}/", null)
                    .Replace(".axf", null);
                if (StellarVizContext.ShaderToAxFFilesMap.TryGetValue(shaderFileName,
                        out var axfFilename))
                {
                    renderIrayMaterial = StellarScene.DistillAxFMaterial(axfFilename);
                }
            }
            else
            {
                // Splits the declaration on ::, rebuilds the module from every segment but the
                // last, and finds a cache key containing module::material. E.g. "::base::plastic"
                // gives module "::base" and pattern "::base::plastic"; the material name passed on
                // is the last segment of the key found.
                var moduleSplits = materialDecl.Split(new[] {"::"}, StringSplitOptions.RemoveEmptyEntries);

                var module = "";
                for (int i = 0; i < moduleSplits.Length - 1; i++)
                {
                    module += "::" + moduleSplits[i];
                }
                var modulePath = StellarVizContext.MaterialGraphCache.Keys.FirstOrDefault(k =>
                    k.Contains(module + "::" + moduleSplits[moduleSplits.Length - 1]));
                var moduleAndMat = modulePath.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
                renderIrayMaterial = StellarScene.DistillMdlMaterial(module, moduleAndMat[(moduleAndMat.Length - 1)], StellarVizContext.ShaderPaths, distillerTextureWidth);
            }

            if (renderIrayMaterial == null)
                return;

            // The distilled material is disposed once every field has been read.
            using (renderIrayMaterial)
            {
                // The default DsPbr attribute set drives the loop. Each attribute the distilled
                // material has is read, and the type of its default value decides how.
                var dsPbrMaterialInfo = Common.Interfaces.Raytrace.Data.DsPbr.DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo(Common.Interfaces.Raytrace.Data.DsPbr.DsPbrMaterialDefinitionParser.DefaultMaterialId);
                foreach (var attr in dsPbrMaterialInfo.GenericMaterialAttributeSet.Attributes.Keys)
                {
                    if (!renderIrayMaterial.HasField(attr))
                    {
                        continue;
                    }

                    var value = dsPbrMaterialInfo.GenericMaterialAttributeSet.Attributes[attr].Value;

                    // Declared inside the loop, so a texture found for one attribute never carries
                    // over to the next.
                    StellarTexture renderIrayTexture = null;
                    if (value is Color3F)
                    {
                        Float3 dsPbrValue;
                        if (renderIrayMaterial.IsSpectrumParam(attr))
                        {
                            var param = renderIrayMaterial.GetParamAsSpectrumParam(attr);
                            dsPbrValue = param.GetScalar();
                            // A textured parameter reports a scalar of one plus its texture, which
                            // is converted to sRGB RGBA8 when in another format, so every texture
                            // handed out uses that format.
                            if (param.HasTexture())
                            {
                                dsPbrValue = Float3.One;
                                renderIrayTexture = StellarScene.GetTexture(param.GetTextureRef());
                                if (renderIrayTexture.Format() != StellarTextureFormat.RGBA8_sRGB)
                                {
                                    renderIrayTexture = renderIrayTexture.ConvertTosRGBA8();
                                }
                            }
                        }
                        else
                        {
                            dsPbrValue = renderIrayMaterial.GetParamAsCol(attr);
                        }

                        // Only these four color attributes are written, and textures are kept only
                        // for diffuse and specular.
                        if (attr == DsPbrMaterial.DiffuseMapParameterName)
                        {
                            distillerData.DiffuseColor = dsPbrValue;
                            if (renderIrayTexture != null)
                                distillerData.DiffuseTextureData = new DistillerTextureData { Width = renderIrayTexture.Width(), Height = renderIrayTexture.Height(), PixelSize = renderIrayTexture.PixelSize(), PixelData = renderIrayTexture.Read() };
                        }
                        else if (attr == DsPbrMaterial.SpecularMapParameterName)
                        {
                            distillerData.GlossyColor = dsPbrValue;
                            if (renderIrayTexture != null)
                                distillerData.GlossyTextureData = new DistillerTextureData { Width = renderIrayTexture.Width(), Height = renderIrayTexture.Height(), PixelSize = renderIrayTexture.PixelSize(), PixelData = renderIrayTexture.Read() };
                        }
                        else if (attr == "attenuationColor")
                        {
                            distillerData.AttenuationColor = dsPbrValue;
                        }
                        else if (attr == "subsurfaceColor")
                        {
                            distillerData.SubSurfaceColor = dsPbrValue;
                        }
                    }
                    else if (value is float)
                    {
                        float dsPbrValue;
                        // Same scalar-or-texture reading as for colors, with 1.0 when textured;
                        // textures are kept only for roughness, metallic, the transparency map and
                        // both anisotropy attributes.
                        if (renderIrayMaterial.IsFloatParam(attr))
                        {
                            var param = renderIrayMaterial.GetParamAsFloatParam(attr);
                            dsPbrValue = param.GetScalar();
                            if (param.HasTexture())
                            {
                                dsPbrValue = 1.0f;
                                renderIrayTexture = StellarScene.GetTexture(param.GetTextureRef());
                                if (renderIrayTexture.Format() != StellarTextureFormat.RGBA8_sRGB)
                                {
                                    renderIrayTexture = renderIrayTexture.ConvertTosRGBA8();
                                }
                            }
                        }
                        else
                        {
                            dsPbrValue = renderIrayMaterial.GetParamAsFloat(attr);
                        }

                        if (attr == DsPbrMaterial.SpecularFactorMapParameterName)
                        {
                            distillerData.GlossyWeight = dsPbrValue;
                        }
                        else if (attr == DsPbrMaterial.RoughnessMapParameterName)
                        {
                            distillerData.GlossyRoughness = dsPbrValue;
                            if (renderIrayTexture != null)
                                distillerData.RoughnessTextureData = new DistillerTextureData { Width = renderIrayTexture.Width(), Height = renderIrayTexture.Height(), PixelSize = renderIrayTexture.PixelSize(), PixelData = renderIrayTexture.Read() };
                        }
                        else if (attr == "ior")
                        {
                            distillerData.IndexOfRefraction = dsPbrValue;
                        }
                        else if (attr == DsPbrMaterial.MetallicMapParameterName)
                        {
                            distillerData.Metallic = dsPbrValue;
                            if (renderIrayTexture != null)
                                distillerData.MetallicTextureData = new DistillerTextureData { Width = renderIrayTexture.Width(), Height = renderIrayTexture.Height(), PixelSize = renderIrayTexture.PixelSize(), PixelData = renderIrayTexture.Read() };
                        }
                        else if (attr == DsPbrMaterial.TransparencyMapParameterName)
                        {
                            distillerData.Opacity = dsPbrValue;
                            if (renderIrayTexture != null)
                                distillerData.AlphaTextureData = new DistillerTextureData { Width = renderIrayTexture.Width(), Height = renderIrayTexture.Height(), PixelSize = renderIrayTexture.PixelSize(), PixelData = renderIrayTexture.Read() };
                        }
                        else if (attr == DsPbrMaterial.ClearCoatMapParameterName)
                        {
                            distillerData.ClearCoatAmount = dsPbrValue;
                        }
                        else if (attr == DsPbrMaterial.ClearCoatRoughnessMapParameterName)
                        {
                            distillerData.ClearCoatRoughness = dsPbrValue;
                        }
                        else if (attr == "transparency")
                        {
                            distillerData.Transparency = dsPbrValue;
                        }
                        else if (attr == "attenuation")
                        {
                            distillerData.ColorDensity = dsPbrValue;
                        }
                        else if (attr == DsPbrMaterial.AnisotropicMapParameterName)
                        {
                            distillerData.Anisotropy = dsPbrValue;
                            if (renderIrayTexture != null)
                                distillerData.AnisotropyTextureData = new DistillerTextureData { Width = renderIrayTexture.Width(), Height = renderIrayTexture.Height(), PixelSize = renderIrayTexture.PixelSize(), PixelData = renderIrayTexture.Read() };
                        }
                        else if (attr == DsPbrMaterial.AnisotropicRotationMapParameterName)
                        {
                            distillerData.AnisotropyRotation = dsPbrValue;
                            if (renderIrayTexture != null)
                                distillerData.AnisotropyRotationTextureData = new DistillerTextureData { Width = renderIrayTexture.Width(), Height = renderIrayTexture.Height(), PixelSize = renderIrayTexture.PixelSize(), PixelData = renderIrayTexture.Read() };
                        }
                    }
                    else if (value is bool)
                    {
                        // Only thinWalled is stored.
                        bool dsPbrValue;
                        dsPbrValue = renderIrayMaterial.GetParamAsBool(attr);
                        if (attr == "thinWalled")
                        {
                            distillerData.ThinWalled = dsPbrValue;
                        }
                    }
                    else if (value is DsPbrEnum)
                    {
                        renderIrayMaterial.GetParamAsInt(attr);
                    }
                    else if (value is Float3)
                    {
                        // Float3 attributes are read as normal samplers; only a bump map texture
                        // is stored, and only when one is present.
                        var param = renderIrayMaterial.GetParamAsNormalSampler(attr);

                        if (param.HasTexture())
                        {
                            renderIrayTexture = StellarScene.GetTexture(param.GetTextureRef());
                            if (renderIrayTexture.Format() != StellarTextureFormat.RGBA8_sRGB)
                            {
                                renderIrayTexture = renderIrayTexture.ConvertTosRGBA8();
                            }
                        }

                        if (attr == DsPbrMaterial.BumpMapParameterName && renderIrayTexture != null) {
                            distillerData.BumpMapTextureData = new DistillerTextureData
                            {
                                Width = renderIrayTexture.Width(), Height = renderIrayTexture.Height(), PixelSize = renderIrayTexture.PixelSize(), PixelData = renderIrayTexture.Read()
                            };
                        }
                    }
                    else
                    {
                        throw new NotImplementedException("Implement it!");
                    }
                }
            }
        }

        /// <summary>
        /// Forwards all toon settings to the context in one call; the three methods below each set
        /// a single setting.
        /// </summary>
        public void UpdateToon(bool enabled, RenderLayers baseCanvas, Color3F edgeColor, float detailLevel)
        {
            _context.UpdateToon(enabled, baseCanvas, edgeColor, detailLevel);
        }

        public void UpdateToonDetailLevel(float detailLevel)
        {
            _context.ToonDetailLevel = detailLevel;
        }

        public void UpdateToonEdgeColor(Color3F edgeColor)
        {
            _context.ToonEdgeColor = edgeColor;
        }

        public void UpdateToonBaseCanvas(RenderLayers baseCanvas)
        {
            _context.ToonBaseCanvas = baseCanvas;
        }

        /// <summary>
        /// Merges the options into the context under this name; ApplyOptions runs whenever the
        /// context raises OptionsChanged.
        /// </summary>
        public void UpdateOptions(string optionsName, Options options)
        {
            _context.AccumulateOptions(optionsName, options);
        }

        /// <summary>
        /// One camera per render layer, indexed by layer. SetCurrentCamera replaces or appends
        /// entries, and cameras leave the list only through a rebuild with fewer layers, Delete or
        /// Dispose.
        /// </summary>
        private readonly List<IStellarVizCamera> _currentCameras;

        /// <summary>
        /// Handles OptionsChanged, where e lists the changed keys; it gates the section cap refresh
        /// and is passed on to the environment lights, ground and cameras. Denoiser settings are
        /// copied only when present.
        /// </summary>
        private void ApplyOptions(object sender, List<string> e)
        {
            if (Options.HasEntry("post_denoiser_start_iteration"))
                _context.DenoiserStartPass = Options.GetInt("post_denoiser_start_iteration");
            if (Options.HasEntry("post_denoiser_enabled"))
                _context.DenoiserEnabled = Options.GetBool("post_denoiser_enabled");

            // Section planes are synced only when enabled and listed; otherwise existing cut
            // planes stay as they are.
            if (Options.EstablishSectionPlanes && Options.SectionPlanes != null)
            {
                // ToList snapshots the cut planes so stale ones can be removed from the registry
                // during the loop; a plane is stale when its data no longer appears in the
                // options.
                foreach (var t in _cutPlanes.Items.ToList().Where(cp => !Options.SectionPlanes.Contains(cp.CutPlaneData)))
                {
                    t.Disable();
                    t.Dispose();
                    _cutPlanes.Remove(t.Name);
                }

                for (int i = 0; i < Options.SectionPlanes.Length; i++)
                {
                    var plane = Options.SectionPlanes[i];
                    // New planes are named by the lowest number that no kept plane holds, which is
                    // their index in the options array when no plane is kept.
                    if (_cutPlanes.Items.All(cp => plane != cp.CutPlaneData))
                    {
                        var id = 0;
                        while (_cutPlanes.Has(id.ToString()))
                            id++;
                        _cutPlanes.AddCutPlane(new StellarVizCutPlane(id.ToString(), plane, this));
                    }
                }

                // Caps are pushed to every shape only when the cap switch or cap color changed in
                // this batch.
                if (e.Contains("section_caps_enabled") || e.Contains("section_caps_color"))
                {
                    foreach (var shape in Shapes.Items)
                    {
                        var enable = Options.GetBool("section_caps_enabled");
                        shape.SetCutPlaneCaps(enable);
                        shape.SetSectionCapsColor(Options.GetColor4F("section_caps_color"), enable);
                    }
                }

                // Ray epsilon is 1e-6 with caps on and 1e-4 otherwise, and it is set on every
                // batch while section planes are enabled.
                if (Options.GetBool("section_caps_enabled"))
                {
                    StellarScene.SetRayEpsilon(0.000001f);
                }
                else
                {
                    StellarScene.SetRayEpsilon(0.0001f);
                }
            }

            _environment?.UpdateOptions(Options, e);
            _environmentSkyLight?.UpdateOptions(Options, e);
            _ground?.UpdateOptions(Options, e);

            // Advanced caustics change only when the option is present.
            if (Options.HasEntry("iray_caustic_sampler"))
            {
                _context.AdvancedCausticsEnabled =
                    Options.GetBool("iray_caustic_sampler");
            }

            _currentCameras?.ForEach(currentCamera => currentCamera?.UpdateOptions(Options, e));
        }

        /// <summary>
        /// Reacts only to RenderTechnique changes. Entering the denoiser distills materials where
        /// required and sets every camera's shutter to 0 to 0; any other technique reverts the
        /// distillation and restores the interval saved in _shutterTimes.
        /// </summary>
        private void ContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RenderTechnique")
            {
                if (_context.RenderTechnique == StellarRenderTechnique.Denoiser)
                {
                    foreach(var material in Materials.Items)
                    {
                        material.DistillIfRequired();
                    }
                    _currentCameras.ForEach(c => c?.SetShutterTime(0, 0));
                }
                else
                {
                    foreach (var material in Materials.Items)
                    {
                        material.RevertDistillIfNeeded();
                    }
                    _currentCameras.ForEach(c => c?.SetShutterTime(_shutterTimes.OpenTime, _shutterTimes.CloseTime));
                }
            }
        }

        /// <summary>
        /// Resolves a name by checking lights, materials, decals, cut planes and shapes in that
        /// order. An instance name is followed to its attached name and resolved again. Null, empty
        /// and unmatched names give null, and cameras, groups and meshes are not looked up.
        /// </summary>
        public IStellarVizSceneItem GetSceneItemByName(string itemName)
        {
            if (string.IsNullOrEmpty(itemName))
                return null;

            if (Lights.Has(itemName)) return Lights.Get(itemName);
            if (Materials.Has(itemName)) return Materials.Get(itemName);
            if (Decals.Has(itemName)) return Decals.Get(itemName);
            if (_cutPlanes.Has(itemName)) return _cutPlanes.Get(itemName);
            if (Shapes.Has(itemName)) return Shapes.Get(itemName);
            if (Instances.Has(itemName)) return GetSceneItemByName(Instances.Get(itemName).AttachedName);

            return null;
        }

        /// <summary>
        /// Motion blur follows the layer-0 camera, and ForceOptix is set only when blur is on and
        /// at least one shape has motion transforms; e.g. blur on with no moving shape gives false.
        /// With no camera, both values keep their previous state.
        /// </summary>
        public void EvaluateOptixRequirements()
        {
            if (CurrentCamera(0) == null) return;

            MotionBlurEnabled = CurrentCamera(0).MotionBlurEnabled;
            _context.ForceOptix = MotionBlurEnabled && Shapes.Items.Any(shape => shape.MotionTransforms.Any());
        }
    }
}
