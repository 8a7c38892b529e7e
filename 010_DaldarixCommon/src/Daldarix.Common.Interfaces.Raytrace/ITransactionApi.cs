/*
 * Declares the contract for one scene-change batch of a renderer API, created by
 * IRendererApi.CreateTransaction for a context id. Scene objects are addressed only by their
 * string names: Declare methods add them, Modify methods change them and Delete methods remove
 * them. Some methods link names together, such as shader connections, group membership and
 * projectors. The toon and stereo updates use the same values that IRenderTarget keeps for
 * post-processing.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// One batch of scene changes: objects are declared, modified and deleted by name, and the
    /// batch is committed (Dispose commits what was not committed or cancelled).
    /// </summary>
    public interface ITransactionApi : IDisposable
    {
        void Commit();

        void Cancel();

        void DeclareCamera(string cameraName, Camera camera);

        void DeclareDecal(string decalName, Decal decal);

        void DeclareGroup(string groupName, Group group);

        void DeclareImage(string imageName, Data.Image image);

        void DeclareInstance(string instanceName, Instance instance);

        void DeclareLight(string lightName, Light light);

        void DeclareMaterial(string materialName, Material material);

        void DeclareOptions(string optionsName, Options options);

        /// <summary>
        /// Unlike the other declarations, a projector takes no data object; it is built from the
        /// names of an instance and a coordinate-transform shader.
        /// </summary>
        void DeclareProjector(string projectorName, string instanceName, string coordinateTransformShaderName);

        void DeclareScene(string sceneName, Scene scene);

        void DeclareShader(string functionName, Function function);

        void DeclareShaderGraph(string graphName, ShaderGraph shaderGraph);

        void DeclareTexture(string textureName, Texture texture);

        void DeclareTriangleMesh(string meshName, TriangleMesh triangleMesh);

        void CreateLightProfile(string lightProfileName, string lightShaderName, string profileFilepath);

        /// <summary>
        /// Links the resultParameter output of functionName to the parameterLinked input of
        /// targetFunction.
        /// </summary>
        void CreateShaderConnection(string functionName, string targetFunction, string parameterLinked, string resultParameter);

        /// <summary>
        /// Takes no source function, so a link is found by its target function and input parameter
        /// alone.
        /// </summary>
        void RemoveShaderConnection(string targetFunction, string parameterLinked);

        void Delete(string objectName);

        void DeleteAttribute(string attributeSetName, string attribute);

        void DeleteTriangleMesh(string meshName);

        void GroupInstanceInsert(string groupName, string instance);

        void GroupInstanceDelete(string groupName, string instance);

        void LoadMesh(string meshName, string filename);

        void ModifyAttributes(string objectName, AttributeSet attributes);

        void ModifyCamera(string cameraName, Camera camera);

        /// <summary>
        /// Changes the camera window, the part of the image rendered, which is what an
        /// ITileSplitter tile is rendered through.
        /// </summary>
        void ModifyCameraWindow(string cameraName, Camera camera);

        void ModifyDecal(string decalName, Decal decal);

        void ModifyGroup(string groupName, Group group);

        void ModifyInstance(string instanceName, Instance instance);

        void ModifyLight(string lightName, Light light);

        void ModifyMaterial(string materialName, Material material);

        void ModifyMeshUVs(string meshName, TriangleMesh mesh);

        void ModifyOptions(string optionsName, Options options);

        void ModifyScene(string sceneName, Scene scene);

        void ModifyShader(string functionName, Function function);

        void ModifyShaderGraph(string graphName, ShaderGraph shaderGraph);

        /// <summary>
        /// maxEdgeLength is the longest triangle edge the named mesh is approximated with.
        /// </summary>
        void ModifyTriangleMeshApprox(string meshName, float maxEdgeLength);

        void ModifyTriangleMeshDisplacability(string meshName, bool displacable);

        /// <summary>
        /// Distils the named material into simple PBR values and textures of the given size.
        /// </summary>
        void ProcessMDLDistiller(string materialInstanceName, int distillerTextureWidth, int distillerTextureHeight, ref MDLDistillerData mdlDistillerData);

        /// <summary>
        /// Sets the named camera's image size in pixels.
        /// </summary>
        void Reshape(string cameraName, int width, int height);

        void SetBackplateColor(string cameraName, float r, float g, float b, float a);

        void SetBackplateFunction(string cameraName, string backplateFn);

        /// <summary>
        /// Unlike the other camera setters, shutter times are set on an options object, given by
        /// its name.
        /// </summary>
        void SetCameraShutterTime(string optionsName, float minTime, float maxTime);

        void SetInstanceTransform(string instanceName, InstanceTransform instance);

        void UpdateStereo(bool on);

        /// <summary>
        /// Has the same parameters as IRenderTarget.UpdateToon and sets all toon values at once;
        /// the three methods below each change one of them.
        /// </summary>
        void UpdateToon(bool enabled, RenderLayers baseCanvas, Color3F edgeColor, float detailLevel);

        void UpdateToonBaseCanvas(RenderLayers baseCanvas);

        void UpdateToonDetailLevel(float detailLevel);

        void UpdateToonEdgeColor(Color3F edgeColor);
    }
}
