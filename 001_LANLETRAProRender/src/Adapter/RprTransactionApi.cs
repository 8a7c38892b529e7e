/*
 * Collects scene edits as closures in a locked list and passes them to the render loop as one
 * batch when Commit is called. Every Declare, Modify, Delete and Set method queues a call on the
 * shared transaction State instead of changing it at once. Cancel drops the pending batch, and
 * Dispose commits it rather than losing it. The stereo and toon methods skip the queue and call
 * the API directly.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using LANLETRA.ProRender.Common;
using Interfaces = Daldarix.Common.Interfaces;

namespace LANLETRA.ProRender.Adapter
{
    /// <summary>
    /// This class buffers scene changes into a transaction that is sent to the RenderLoop class when Commit is called.
    /// </summary>
    internal class RprTransactionApi : Disposable, Interfaces.Raytrace.ITransactionApi
    {
        /// <summary>
        /// Receives each committed batch; its State is what the queued closures act on when they
        /// run.
        /// </summary>
        readonly RprRenderLoop _renderLoop;
        /// <summary>
        /// Used only by the stereo and toon methods, which apply at once rather than at Commit.
        /// </summary>
        readonly RprApi _api;

        /// <summary>
        /// Current active state of the rendering subsystem.
        /// </summary>
        private RprTransactionState State => _renderLoop.State;

        /// <summary>
        /// Starts with an empty batch; nothing reaches the render loop before the first Commit.
        /// </summary>
        public RprTransactionApi(RprRenderLoop renderLoop, RprApi api)
        {
            _renderLoop = renderLoop;
            _api = api;
        }

        /// <summary>
        /// Guards _actions, so edits queued from several threads cannot interleave with a Commit or
        /// Cancel.
        /// </summary>
        readonly object _lock = new object();
        /// <summary>
        /// Pending edits in the order they were queued; they run only when committed.
        /// </summary>
        readonly List<Action> _actions = new List<System.Action>();

        /// <summary>
        /// Disposing commits whatever is still pending, so queued edits are sent rather than
        /// dropped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Commit();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Appends under the lock. The action is not run here, and a null action is stored like any
        /// other.
        /// </summary>
        public void EnqueueAction(Action change)
        {
            lock (_lock)
            {
                _actions.Add(change);
            }
        }

        /// <summary>
        /// Discards every edit queued since the last Commit; committed batches are not affected.
        /// </summary>
        public void Cancel()
        {
            lock (_lock)
            {
                _actions.Clear();
            }
        }

        public void Commit()
        {
            lock (_lock)
            {
                // A copy is handed over because _actions is cleared on the next line; passing the
                // list itself would leave the render loop with an empty batch.
                _renderLoop.EnqueueActions(new List<Action>(_actions));
                _actions.Clear();
            }
        }

        public void CreateLightProfile(string lightProfileName, string lightShaderName, string profileFilepath)
        {
            // The lambda reads State only when it runs on the render loop, so it acts on whatever
            // state the loop holds at that time.
            EnqueueAction(() => { State.CreateLightProfile(lightProfileName, lightShaderName, profileFilepath); });
        }

        public void CreateShaderConnection(string functionName, string targetFunction, string parameterLinked, string resultParameter)
        {
            EnqueueAction(() => { State.CreateShaderConnection(functionName, targetFunction, parameterLinked, resultParameter); });
        }

        public void DeclareCamera(string cameraName, Interfaces.Raytrace.Data.Camera camera)
        {
            // The closure captures the camera reference, not a copy, so changes made to that
            // object before the batch runs are seen by DeclareCamera.
            EnqueueAction(() => { State.DeclareCamera(cameraName, camera); });
        }

        public void DeclareDecal(string decalName, Interfaces.Raytrace.Data.Decal decal)
        {
            EnqueueAction(() => { State.DeclareDecal(decalName, decal); });
        }

        public void DeclareGroup(string groupName, Interfaces.Raytrace.Data.Group group)
        {
            EnqueueAction(() => { State.DeclareGroup(groupName, group); });
        }

        public void DeclareImage(string imageName, Interfaces.Raytrace.Data.Image image)
        {
            EnqueueAction(() => { State.DeclareImage(imageName, image); });
        }

        public void DeclareInstance(string instanceName, Interfaces.Raytrace.Data.Instance instance)
        {
            EnqueueAction(() => { State.DeclareInstance(instanceName, instance); });
        }

        public void DeclareLight(string lightName, Interfaces.Raytrace.Data.Light light)
        {
            EnqueueAction(() => { State.DeclareLight(lightName, light); });
        }

        public void DeclareMaterial(string materialName, Interfaces.Raytrace.Data.Material material)
        {
            EnqueueAction(() => { State.DeclareMaterial(materialName, material); });
        }

        public void DeclareOptions(string optionsName, Interfaces.Raytrace.Data.Options options)
        {
            EnqueueAction(() => { State.DeclareOptions(optionsName, options); });
        }

        public void DeclareProjector(string projectorName, string instanceName, string coordinateTransformShaderName)
        {
            EnqueueAction(() => { State.DeclareProjector(projectorName, instanceName, coordinateTransformShaderName); });
        }

        public void DeclareScene(string sceneName, Interfaces.Raytrace.Data.Scene scene)
        {
            EnqueueAction(() => { State.DeclareScene(sceneName, scene); });
        }

        public void DeclareShader(string functionName, Interfaces.Raytrace.Data.Function function)
        {
            EnqueueAction(() => { State.DeclareShader(functionName, function); });
        }

        public void DeclareShaderGraph(string graphName, Interfaces.Raytrace.Data.ShaderGraph shaderGraph)
        {
            EnqueueAction(() => { State.DeclareShaderGraph(graphName, shaderGraph); });
        }

        public void DeclareTexture(string textureName, Interfaces.Raytrace.Data.Texture texture)
        {
            EnqueueAction(() => { State.DeclareTexture(textureName, texture); });
        }

        public void DeclareTriangleMesh(string meshName, Interfaces.Raytrace.Data.TriangleMesh triangleMesh)
        {
            EnqueueAction(() => { State.DeclareTriangleMesh(meshName, triangleMesh); });
        }

        /// <summary>
        /// Queued like the other edits, so the object stays in the render state until the batch
        /// holding this deletion runs.
        /// </summary>
        public void Delete(string objectName)
        {
            EnqueueAction(() => { State.Delete(objectName); });
        }

        public void DeleteAttribute(string attributeSetName, string attribute)
        {
            EnqueueAction(() => { State.DeleteAttribute(attributeSetName, attribute); });
        }

        public void DeleteTriangleMesh(string meshName)
        {
            EnqueueAction(() => { State.DeleteTriangleMesh(meshName); });
        }

        public void GroupInstanceDelete(string groupName, string instance)
        {
            EnqueueAction(() => { State.GroupInstanceDelete(groupName, instance); });
        }

        public void GroupInstanceInsert(string groupName, string instance)
        {
            EnqueueAction(() => { State.GroupInstanceInsert(groupName, instance); });
        }

        public void LoadMesh(string meshName, string filename)
        {
            EnqueueAction(() => { State.LoadMesh(meshName, filename); });
        }

        public void ModifyAttributes(string objectName, Interfaces.Raytrace.Data.AttributeSet attributes)
        {
            EnqueueAction(() => { State.ModifyAttributes(objectName, attributes); });
        }

        public void ModifyCamera(string cameraName, Interfaces.Raytrace.Data.Camera camera)
        {
            // The full camera update may resize or dirty the tile; ModifyCameraWindow below is the
            // variant that avoids this.
            EnqueueAction(() => { State.ModifyCamera(cameraName, camera); });
        }

        /// <summary>
        /// Caringly update the camera.
        /// The problem with ModifyCamera is that is may require a resize/dirtying of the tile and cause
        /// unexpected device memory reallocations.  We don't wish it to do so.
        /// </summary>
        public void ModifyCameraWindow(string cameraName, Interfaces.Raytrace.Data.Camera camera)
        {
            EnqueueAction(() => { State.ModifyCameraWindow(cameraName, camera); });
        }

        public void ModifyDecal(string decalName, Interfaces.Raytrace.Data.Decal decal)
        {
            EnqueueAction(() => { State.ModifyDecal(decalName, decal); });
        }

        public void ModifyGroup(string groupName, Interfaces.Raytrace.Data.Group group)
        {
            EnqueueAction(() => { State.ModifyGroup(groupName, group); });
        }

        public void ModifyInstance(string instanceName, Interfaces.Raytrace.Data.Instance instance)
        {
            EnqueueAction(() => { State.ModifyInstance(instanceName, instance); });
        }

        public void ModifyLight(string lightName, Interfaces.Raytrace.Data.Light light)
        {
            EnqueueAction(() => { State.ModifyLight(lightName, light); });
        }

        public void ModifyMaterial(string materialName, Interfaces.Raytrace.Data.Material material)
        {
            EnqueueAction(() => { State.ModifyMaterial(materialName, material); });
        }

        public void ModifyMeshUVs(string meshName, Interfaces.Raytrace.Data.TriangleMesh mesh)
        {
            EnqueueAction(() => { State.ModifyMeshUVs(meshName, mesh); });
        }

        public void ModifyOptions(string optionsName, Interfaces.Raytrace.Data.Options options)
        {
            EnqueueAction(() => { State.ModifyOptions(optionsName, options); });
        }

        public void ModifyScene(string sceneName, Interfaces.Raytrace.Data.Scene scene)
        {
            EnqueueAction(() => { State.ModifyScene(sceneName, scene); });
        }

        public void ModifyShader(string functionName, Interfaces.Raytrace.Data.Function function)
        {
            EnqueueAction(() => { State.ModifyShader(functionName, function); });
        }

        public void ModifyShaderGraph(string graphName, Interfaces.Raytrace.Data.ShaderGraph shaderGraph)
        {
            EnqueueAction(() => { State.ModifyShaderGraph(graphName, shaderGraph); });
        }

        public void ModifyTriangleMeshApprox(string meshName, float maxEdgeLength)
        {
            EnqueueAction(() => { State.ModifyTriangleMeshApprox(meshName, maxEdgeLength); });
        }

        public void ModifyTriangleMeshDisplacability(string meshName, bool displacable)
        {
            EnqueueAction(() => { State.ModifyTriangleMeshDisplacability(meshName, displacable); });
        }

        public void ProcessMDLDistiller(string materialInstanceName, int distillerTextureWidth,
            int distillerTextureHeight, ref MDLDistillerData mdlDistillerData)
        {
        }

        public void RemoveShaderConnection(string targetFunction, string parameterLinked)
        {
            EnqueueAction(() => { State.RemoveShaderConnection(targetFunction, parameterLinked); });
        }

        public void Reshape(string cameraName, int width, int height)
        {
            // The new size applies only when the committed batch runs; until then, renders use the
            // previous size.
            EnqueueAction(() => { State.Reshape(cameraName, width, height); });
        }

        public void SetBackplateColor(string cameraName, float r, float g, float b, float a)
        {
            EnqueueAction(() => { State.SetBackplateColor(cameraName, r, g, b, a); });
        }

        public void SetBackplateFunction(string cameraName, string backplateFn)
        {
            EnqueueAction(() => { State.SetBackplateFunction(cameraName, backplateFn); });
        }

        public void SetCameraShutterTime(string optionsName, float minTime, float maxTime)
        {
            EnqueueAction(() => { State.SetCameraShutterTime(optionsName, minTime, maxTime); });
        }

        /// <summary>
        /// The transform object is captured by reference, like the other data arguments.
        /// </summary>
        public void SetInstanceTransform(string instanceName, InstanceTransform instance)
        {
            EnqueueAction(() => { State.SetInstanceTransform(instanceName, instance); });
        }

        public void UpdateStereo(bool on)
        {
            // Applied immediately through the API, so it is not dropped by Cancel and does not
            // wait for Commit.
            _api.UpdateStereo(on);
        }

        public void UpdateToon(bool enabled, Interfaces.Framework.RenderLayers baseCanvas, Color3F edgeColor, float detailLevel)
        {
            // Like the other toon setters below, this goes straight to the API and ignores the
            // pending batch.
            _api.UpdateToon(enabled, baseCanvas, edgeColor, detailLevel);
        }

        public void UpdateToonBaseCanvas(Interfaces.Framework.RenderLayers baseCanvas)
        {
            _api.UpdateToonBaseCanvas(baseCanvas);
        }

        public void UpdateToonDetailLevel(float detailLevel)
        {
            _api.UpdateToonDetailLevel(detailLevel);
        }

        public void UpdateToonEdgeColor(Color3F edgeColor)
        {
            _api.UpdateToonEdgeColor(edgeColor);
        }
    }
}
