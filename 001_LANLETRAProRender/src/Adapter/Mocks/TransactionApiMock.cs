/*
 * Implements ITransactionApi with an empty body for every member. Calls that declare, modify,
 * delete or link scene objects are accepted and discarded, and so are Commit and Cancel. No state
 * is kept between calls, so call order does not matter. Names and arguments are never checked,
 * which means duplicate, unknown or null values raise nothing.
 */
namespace LANLETRA.ProRender.Adapter.Mocks
{
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Interfaces.Framework;
    using Daldarix.Common.Interfaces.Raytrace;
    using Daldarix.Common.Interfaces.Raytrace.Data;

    internal class TransactionApiMock : ITransactionApi
    {
        /// <summary>
        /// There is no pending set of changes, so Cancel has nothing to roll back.
        /// </summary>
        public void Cancel()
        {
        }

        /// <summary>
        /// Commit applies nothing, because none of the earlier Declare or Modify calls recorded
        /// anything.
        /// </summary>
        public void Commit()
        {
        }

        /// <summary>
        /// The profile file path is not opened, so a path to a missing file is accepted without
        /// error.
        /// </summary>
        public void CreateLightProfile(string lightProfileName, string lightShaderName, string profileFilepath)
        {
        }

        public void CreateShaderConnection(string functionName, string targetFunction, string parameterLinked, string resultParameter)
        {
        }

        /// <summary>
        /// Declared names are not recorded, so declaring the same name twice, or later modifying or
        /// deleting a name that was never declared, is equally accepted.
        /// </summary>
        public void DeclareCamera(string cameraName, Camera camera)
        {
        }

        public void DeclareDecal(string decalName, Decal decal)
        {
        }

        public void DeclareGroup(string groupName, Group group)
        {
        }

        public void DeclareImage(string imageName, Image image)
        {
        }

        public void DeclareInstance(string instanceName, Instance instance)
        {
        }

        public void DeclareLight(string lightName, Light light)
        {
        }

        public void DeclareMaterial(string materialName, Material material)
        {
        }

        public void DeclareOptions(string optionsName, Options options)
        {
        }

        public void DeclareProjector(string projectorName, string instanceName, string coordinateTransformShaderName)
        {
        }

        public void DeclareScene(string sceneName, Scene scene)
        {
        }

        public void DeclareShader(string functionName, Function function)
        {
        }

        public void DeclareShaderGraph(string graphName, ShaderGraph shaderGraph)
        {
        }

        public void DeclareTexture(string textureName, Texture texture)
        {
        }

        public void DeclareTriangleMesh(string meshName, TriangleMesh triangleMesh)
        {
        }

        /// <summary>
        /// Accepts any name, including names that were never declared or were already deleted.
        /// </summary>
        public void Delete(string objectName)
        {
        }

        public void DeleteAttribute(string attributeSetName, string attribute)
        {
        }

        public void DeleteTriangleMesh(string meshName)
        {
        }

        /// <summary>
        /// No resources are held and there is no disposed flag, so repeated Dispose calls, or
        /// further calls after Dispose, do not throw.
        /// </summary>
        public void Dispose()
        {
        }

        public void GroupInstanceDelete(string groupName, string instance)
        {
        }

        public void GroupInstanceInsert(string groupName, string instance)
        {
        }

        /// <summary>
        /// The filename is not read, so the mesh name stays unknown to this class whatever file is
        /// given.
        /// </summary>
        public void LoadMesh(string meshName, string filename)
        {
        }

        public void ModifyAttributes(string objectName, AttributeSet attributes)
        {
        }

        public void ModifyCamera(string cameraName, Camera camera)
        {
        }

        public void ModifyCameraWindow(string cameraName, Camera camera)
        {
        }

        public void ModifyDecal(string decalName, Decal decal)
        {
        }

        public void ModifyGroup(string groupName, Group group)
        {
        }

        public void ModifyInstance(string instanceName, Instance instance)
        {
        }

        public void ModifyLight(string lightName, Light light)
        {
        }

        public void ModifyMaterial(string materialName, Material material)
        {
        }

        public void ModifyMeshUVs(string meshName, TriangleMesh mesh)
        {
        }

        public void ModifyOptions(string optionsName, Options options)
        {
        }

        public void ModifyScene(string sceneName, Scene scene)
        {
        }

        public void ModifyShader(string functionName, Function function)
        {
        }

        public void ModifyShaderGraph(string graphName, ShaderGraph shaderGraph)
        {
        }

        public void ModifyTriangleMeshApprox(string meshName, float maxEdgeLength)
        {
        }

        public void ModifyTriangleMeshDisplacability(string meshName, bool displacable)
        {
        }

        /// <summary>
        /// The ref argument is never assigned, so the caller's mdlDistillerData keeps the value it
        /// passed in, and the texture width and height are not checked.
        /// </summary>
        public void ProcessMDLDistiller(string materialInstanceName, int distillerTextureWidth, int distillerTextureHeight, ref MDLDistillerData mdlDistillerData)
        {
        }

        public void RemoveShaderConnection(string targetFunction, string parameterLinked)
        {
        }

        /// <summary>
        /// Camera sizes are not stored or checked, so widths and heights of zero or below are
        /// accepted.
        /// </summary>
        public void Reshape(string cameraName, int width, int height)
        {
        }

        public void SetBackplateColor(string cameraName, float r, float g, float b, float a)
        {
        }

        public void SetBackplateFunction(string cameraName, string backplateFn)
        {
        }

        public void SetCameraShutterTime(string optionsName, float minTime, float maxTime)
        {
        }

        /// <summary>
        /// The transform is discarded, so a later ModifyInstance or Delete for the same instance
        /// name sees no earlier position.
        /// </summary>
        public void SetInstanceTransform(string instanceName, InstanceTransform instance)
        {
        }

        public void UpdateStereo(bool on)
        {
        }

        /// <summary>
        /// None of the toon arguments are kept, so the separate base canvas, edge color and detail
        /// level updates below have nothing to read back or combine with.
        /// </summary>
        public void UpdateToon(bool enabled, RenderLayers baseCanvas, Color3F edgeColor, float detailLevel)
        {
        }

        public void UpdateToonBaseCanvas(RenderLayers baseCanvas)
        {
        }

        public void UpdateToonDetailLevel(float detailLevel)
        {
        }

        public void UpdateToonEdgeColor(Color3F edgeColor)
        {
        }
    }
}
