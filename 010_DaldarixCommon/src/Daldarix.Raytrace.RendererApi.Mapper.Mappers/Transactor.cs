/*
 * Wraps each transaction created by the provider's renderer API in a forwarding object, so callers
 * write to the renderer as with the raw transaction while the Transactor learns when it ends. The
 * API is asked of the provider at each push rather than stored. Disposing the wrapper disposes the
 * renderer transaction first and then raises TransactionComplete unless Cancel was called; Commit
 * alone raises nothing. Subclasses such as DocumentTransactor inherit this behaviour unchanged.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Opens transactions on the provider's renderer API and raises TransactionComplete when one
    /// is disposed without being cancelled (disposing commits).
    /// </summary>
    public class Transactor : ITransactor
    {
        /// <summary>
        /// Kept instead of the API itself; each push reads RendererApi from it anew.
        /// </summary>
        private readonly IRendererApiProvider rendererApiProvider;

        /// <summary>
        /// Stored without a null check, so a null provider fails only at the first push.
        /// </summary>
        public Transactor(IRendererApiProvider rendererApiProvider)
        {
            this.rendererApiProvider = rendererApiProvider;
        }

        /// <summary>
        /// Raised synchronously on the thread that disposes a transaction, so handlers have run
        /// before that Dispose returns.
        /// </summary>
        public event EventHandler TransactionComplete;

        /// <summary>
        /// A transaction on the default renderer context only, not passed on to other listeners.
        /// </summary>
        public ITransactionApi PushNonBroadcastTransaction()
        {
            // Each call returns a fresh wrapper around a new renderer transaction; the caller owns
            // it and must dispose it, or no TransactionComplete is raised for it.
            return new CompletingTransaction(rendererApiProvider.RendererApi.CreateTransaction(), this);
        }

        /// <summary>
        /// Forwards every call to the renderer's transaction and reports the end of it.
        /// </summary>
        private sealed class CompletingTransaction : ITransactionApi
        {
            /// <summary>
            /// The renderer's transaction; every member here calls the same member on it.
            /// </summary>
            private readonly ITransactionApi inner;
            /// <summary>
            /// Needed because only code inside Transactor may invoke its event, and a nested class
            /// has that access.
            /// </summary>
            private readonly Transactor owner;
            /// <summary>
            /// Set by Cancel and never cleared, so a later Dispose raises no completion even if
            /// more calls followed the cancel.
            /// </summary>
            private bool cancelled;
            /// <summary>
            /// Makes Dispose run once: a second call neither disposes the renderer transaction
            /// again nor raises the event again.
            /// </summary>
            private bool disposed;

            public CompletingTransaction(ITransactionApi inner, Transactor owner)
            {
                this.inner = inner;
                this.owner = owner;
            }

            public void Dispose()
            {
                if (disposed)
                {
                    return;
                }
                // Marked before the inner dispose, so if that throws, a repeat call returns early
                // and no completion is ever raised.
                disposed = true;
                inner.Dispose();
                // The event follows inner.Dispose, so handlers see a closed transaction. Example:
                // declare, Commit, Dispose raises once; declare, Cancel, Dispose raises nothing.
                if (!cancelled)
                {
                    // The sender is the owner, not the wrapper, so handlers cannot reach the
                    // transaction through it.
                    owner.TransactionComplete?.Invoke(owner, EventArgs.Empty);
                }
            }

            public void Cancel()
            {
                // The flag is set before forwarding, so completion stays suppressed even if the
                // renderer's Cancel throws.
                cancelled = true;
                inner.Cancel();
            }

            /// <summary>
            /// Only forwards; completion is tied to Dispose, so a committed but undisposed
            /// transaction has raised nothing yet.
            /// </summary>
            public void Commit() => inner.Commit();
            /// <summary>
            /// From here on each member passes its arguments straight through and checks no state,
            /// so calls after Cancel or Dispose still reach the renderer transaction, which decides
            /// what they do.
            /// </summary>
            public void DeclareCamera(string cameraName, Camera camera) => inner.DeclareCamera(cameraName, camera);
            public void DeclareDecal(string decalName, Decal decal) => inner.DeclareDecal(decalName, decal);
            public void DeclareGroup(string groupName, Group group) => inner.DeclareGroup(groupName, group);
            public void DeclareImage(string imageName, Image image) => inner.DeclareImage(imageName, image);
            public void DeclareInstance(string instanceName, Instance instance) => inner.DeclareInstance(instanceName, instance);
            public void DeclareLight(string lightName, Light light) => inner.DeclareLight(lightName, light);
            public void DeclareMaterial(string materialName, Material material) => inner.DeclareMaterial(materialName, material);
            public void DeclareOptions(string optionsName, Options options) => inner.DeclareOptions(optionsName, options);
            public void DeclareProjector(string projectorName, string instanceName, string coordinateTransformShaderName) => inner.DeclareProjector(projectorName, instanceName, coordinateTransformShaderName);
            public void DeclareScene(string sceneName, Scene scene) => inner.DeclareScene(sceneName, scene);
            public void DeclareShader(string functionName, Function function) => inner.DeclareShader(functionName, function);
            public void DeclareShaderGraph(string graphName, ShaderGraph shaderGraph) => inner.DeclareShaderGraph(graphName, shaderGraph);
            public void DeclareTexture(string textureName, Texture texture) => inner.DeclareTexture(textureName, texture);
            public void DeclareTriangleMesh(string meshName, TriangleMesh triangleMesh) => inner.DeclareTriangleMesh(meshName, triangleMesh);
            public void CreateLightProfile(string lightProfileName, string lightShaderName, string profileFilepath) => inner.CreateLightProfile(lightProfileName, lightShaderName, profileFilepath);
            public void CreateShaderConnection(string functionName, string targetFunction, string parameterLinked, string resultParameter) => inner.CreateShaderConnection(functionName, targetFunction, parameterLinked, resultParameter);
            public void RemoveShaderConnection(string targetFunction, string parameterLinked) => inner.RemoveShaderConnection(targetFunction, parameterLinked);
            /// <summary>
            /// The call MaterialMapUpdater.Destroy makes with a material's name.
            /// </summary>
            public void Delete(string objectName) => inner.Delete(objectName);
            public void DeleteAttribute(string attributeSetName, string attribute) => inner.DeleteAttribute(attributeSetName, attribute);
            public void DeleteTriangleMesh(string meshName) => inner.DeleteTriangleMesh(meshName);
            public void GroupInstanceInsert(string groupName, string instance) => inner.GroupInstanceInsert(groupName, instance);
            public void GroupInstanceDelete(string groupName, string instance) => inner.GroupInstanceDelete(groupName, instance);
            public void LoadMesh(string meshName, string filename) => inner.LoadMesh(meshName, filename);
            public void ModifyAttributes(string objectName, AttributeSet attributes) => inner.ModifyAttributes(objectName, attributes);
            public void ModifyCamera(string cameraName, Camera camera) => inner.ModifyCamera(cameraName, camera);
            public void ModifyCameraWindow(string cameraName, Camera camera) => inner.ModifyCameraWindow(cameraName, camera);
            public void ModifyDecal(string decalName, Decal decal) => inner.ModifyDecal(decalName, decal);
            public void ModifyGroup(string groupName, Group group) => inner.ModifyGroup(groupName, group);
            public void ModifyInstance(string instanceName, Instance instance) => inner.ModifyInstance(instanceName, instance);
            public void ModifyLight(string lightName, Light light) => inner.ModifyLight(lightName, light);
            public void ModifyMaterial(string materialName, Material material) => inner.ModifyMaterial(materialName, material);
            public void ModifyMeshUVs(string meshName, TriangleMesh mesh) => inner.ModifyMeshUVs(meshName, mesh);
            public void ModifyOptions(string optionsName, Options options) => inner.ModifyOptions(optionsName, options);
            public void ModifyScene(string sceneName, Scene scene) => inner.ModifyScene(sceneName, scene);
            public void ModifyShader(string functionName, Function function) => inner.ModifyShader(functionName, function);
            public void ModifyShaderGraph(string graphName, ShaderGraph shaderGraph) => inner.ModifyShaderGraph(graphName, shaderGraph);
            public void ModifyTriangleMeshApprox(string meshName, float maxEdgeLength) => inner.ModifyTriangleMeshApprox(meshName, maxEdgeLength);
            public void ModifyTriangleMeshDisplacability(string meshName, bool displacable) => inner.ModifyTriangleMeshDisplacability(meshName, displacable);
            /// <summary>
            /// Passed on as ref, so whatever the renderer writes into mdlDistillerData reaches the
            /// caller.
            /// </summary>
            public void ProcessMDLDistiller(string materialInstanceName, int distillerTextureWidth, int distillerTextureHeight, ref MDLDistillerData mdlDistillerData) => inner.ProcessMDLDistiller(materialInstanceName, distillerTextureWidth, distillerTextureHeight, ref mdlDistillerData);
            public void Reshape(string cameraName, int width, int height) => inner.Reshape(cameraName, width, height);
            public void SetBackplateColor(string cameraName, float r, float g, float b, float a) => inner.SetBackplateColor(cameraName, r, g, b, a);
            public void SetBackplateFunction(string cameraName, string backplateFn) => inner.SetBackplateFunction(cameraName, backplateFn);
            public void SetCameraShutterTime(string optionsName, float minTime, float maxTime) => inner.SetCameraShutterTime(optionsName, minTime, maxTime);
            public void SetInstanceTransform(string instanceName, InstanceTransform instance) => inner.SetInstanceTransform(instanceName, instance);
            public void UpdateStereo(bool on) => inner.UpdateStereo(on);
            public void UpdateToon(bool enabled, RenderLayers baseCanvas, Color3F edgeColor, float detailLevel) => inner.UpdateToon(enabled, baseCanvas, edgeColor, detailLevel);
            public void UpdateToonBaseCanvas(RenderLayers baseCanvas) => inner.UpdateToonBaseCanvas(baseCanvas);
            public void UpdateToonDetailLevel(float detailLevel) => inner.UpdateToonDetailLevel(detailLevel);
            /// <summary>
            /// Any member added to ITransactionApi needs a forwarder here as well, or this class no
            /// longer compiles.
            /// </summary>
            public void UpdateToonEdgeColor(Color3F edgeColor) => inner.UpdateToonEdgeColor(edgeColor);
        }
    }
}
