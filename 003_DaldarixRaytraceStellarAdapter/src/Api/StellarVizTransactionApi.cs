/*
 * Maps the generic transaction interface onto a Stellar scene. Most declare and modify calls pass
 * their arguments one-to-one to the StellarVizScene read from the context. Texture declarations go
 * through the context itself. Each call changes the scene at once rather than when Commit runs.
 * Some declare and modify pairs share one scene method, so a repeated declaration and a
 * modification take the same path.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Data;

namespace Daldarix.Raytrace.Stellar.Adapter.Api;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public class StellarVizTransactionApi(StellarVizContext context) : ITransactionApi
{
    /// <summary>
    /// The "Stellar" logger is used only for the scopes opened in DeclareInstance and
    /// DeclareMaterial.
    /// </summary>
    private readonly ILog _logger = LogManager.GetLogger("Stellar");

    private bool _disposedValue;
    /// <summary>
    /// This property is initialised once from context.Scene when the object is built. If the
    /// context later exposes a different scene, this object keeps using the first one.
    /// </summary>
    private StellarVizScene Scene { get; } = context.Scene;

    private StellarVizContext Context { get; } = context;
 
    /// <summary>
    /// This only sets the disposed flag. The scene and the context are not disposed here, so they
    /// stay usable by whoever supplied the context.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            _disposedValue = true;
        }
    }


    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void Commit()
    {
    }

    public void Cancel()
    {
    }

    public void DeclareImage(string imageName, Image image)
    {
        Scene.AddImage(imageName, image);
    }

    public void DeclareTexture(string textureName, Texture texture)
    {
        // Unlike the other declarations, textures are created through the context instead of being
        // added to the scene directly.
        Context.CreateTexture(textureName, texture);
    }

    public void DeclareCamera(string cameraName, Camera camera)
    {
        Scene.AddCamera(cameraName, camera);
    }

    public void Reshape(string cameraName, int width, int height)
    {
        // Not implemented
        throw new NotImplementedException();
    }

    public void ModifyCamera(string cameraName, Camera camera)
    {
        Scene.UpdateCamera(cameraName, camera);
    }

    public void ModifyCameraWindow(string cameraName, Camera camera)
    {
        throw new NotImplementedException();
    }

    public void SetBackplateFunction(string cameraName, string backplateFn)
    {
        Scene.SetBackplateFunction(cameraName, backplateFn);
        
    }

    public void SetBackplateColor(string cameraName, float r, float g, float b, float a)
    {
    }

    public void DeclareInstance(string instanceName, Instance instance)
    {
        // The using declaration keeps the log scope open until the method returns, so the scope
        // covers the whole AddInstance call.
        using var _ = _logger.Scope($"StellarVizTransactionApi.DeclareInstance | instanceName: {instanceName}");
        Scene.AddInstance(instanceName, instance);
    }

    public void ModifyInstance(string instanceName, Instance instance)
    {
        Scene.ModifyInstance(instanceName, instance);
    }

    public void SetInstanceTransform(string instanceName, InstanceTransform instance)
    {
        Scene.SetInstanceTransform(instanceName, instance);
    }

    public void CreateLightProfile(string lightProfileName, string lightShaderName, string profileFilepath)
    {
        // The profile is registered in the scene under lightProfileName, and profileFilepath is
        // passed through unchanged.
        Scene.AddIesProfile(lightProfileName, profileFilepath);

    }

    /// <summary>
    /// Declaring options and modifying them both call UpdateOptions. Declaring a name that already
    /// exists therefore behaves like a modification.
    /// </summary>
    public void DeclareOptions(string optionsName, Options options)
    {
        Scene.UpdateOptions(optionsName, options);
    }

    public void ModifyOptions(string optionsName, Options options)
    {
        Scene.UpdateOptions(optionsName, options);
    }

    public void DeclareDecal(string decalName, Decal decal)
    {
        Scene.AddDecal(decalName, decal);
    }

    public void ModifyDecal(string decalName, Decal decal)
    {
        Scene.ModifyDecal(decalName, decal);
    }

    public void DeclareProjector(string projectorName, string instanceName, string coordinateTransformShaderName)
    {
        Scene.DeclareProjector(projectorName, instanceName, coordinateTransformShaderName);
    }

    public void SetCameraShutterTime(string optionsName, float minTime, float maxTime)
    {
        // The shutter interval is applied to the scene as a whole rather than to the options set
        // named by optionsName.
        Scene.SetShutterTime(minTime, maxTime);
    }

    public void DeclareShader(string functionName, Function function)
    {
        Scene.AddShader(functionName, function);
    }

    public void ModifyShader(string functionName, Function function)
    {
        Scene.ModifyShader(functionName, function);
    }

    public void DeclareShaderGraph(string graphName, ShaderGraph shaderGraph)
    {
        Scene.AddShaderGraph(graphName, shaderGraph);
    }

    public void ModifyShaderGraph(string graphName, ShaderGraph shaderGraph)
    {
        Scene.UpdateShaderGraph(graphName, shaderGraph);
    }

    /// <summary>
    /// Because the data is passed by ref, the scene's ProcessDistiller can write its results back
    /// into the caller's mdlDistillerData.
    /// </summary>
    public void ProcessMDLDistiller(string materialInstanceName, int distillerTextureWidth,
        int distillerTextureHeight, ref MDLDistillerData mdlDistillerData)
    {
        Scene.ProcessDistiller(materialInstanceName, distillerTextureWidth, distillerTextureHeight, ref mdlDistillerData);
    }

    public void DeclareTriangleMesh(string meshName, TriangleMesh triangleMesh)
    {
        Scene.AddMesh(meshName, triangleMesh);
    }

    public void ModifyTriangleMeshDisplacability(string meshName, bool displacable)
    {
        // not implemented
    }

    public void ModifyTriangleMeshApprox(string meshName, float maxEdgeLength)
    {
        Scene.ModifyEdgeLength(meshName, maxEdgeLength);
    }

    public void LoadMesh(string meshName, string filename)
    {
        // Not implemented
        throw new NotImplementedException();
    }

    public void ModifyMeshUVs(string meshName, TriangleMesh mesh)
    {
        // Although only UVs are meant to change, the whole mesh object is passed to the scene's
        // general ModifyMesh.
        Scene.ModifyMesh(meshName, mesh);
    }

    public void DeleteTriangleMesh(string meshName)
    {
        Scene.DeleteMesh(meshName);
    }

    public void DeclareLight(string lightName, Light light)
    {
        Scene.AddLight(lightName, light);
    }

    public void ModifyLight(string lightName, Light light)
    {
        Scene.UpdateLight(lightName, light);
    }

    public void DeclareGroup(string groupName, Group group)
    {
        // Groups are stored as transform groups. Members are added with GroupInstanceInsert and
        // removed with GroupInstanceDelete, and both go by the group's name.
        Scene.AddTransformGroup(groupName, group);
    }

    public void ModifyGroup(string groupName, Group group)
    {
        Scene.ModifyGroup(groupName, group);
    }

    public void GroupInstanceInsert(string groupName, string instance)
    {
        Scene.AddInstanceToTransformGroup(groupName, instance);
    }

    public void GroupInstanceDelete(string groupName, string instance)
    {
        Scene.DeleteInstanceFromGroup(groupName, instance);
    }

    public void DeclareScene(string sceneName, Scene scene)
    {
        //Not Implemented
    }

    public void ModifyScene(string sceneName, Scene scene)
    {
        //Not Implemented
    }

    public void ModifyAttributes(string objectName, AttributeSet attributes)
    {
        Scene.ModifyAttributes(objectName, attributes);
    }

    public void DeleteAttribute(string attributeSetName, string attribute)
    {
        Scene.DeleteAttribute(attributeSetName, attribute);
    }

    public void CreateShaderConnection(string functionName, string targetFunction, string parameterLinked, string resultParameter)
    {
        Scene.AddShaderConnection(functionName, targetFunction, parameterLinked, resultParameter);
    }

    public void RemoveShaderConnection(string targetFunction, string parameterLinked)
    {
        Scene.RemoveShaderConnection(targetFunction, parameterLinked);
    }

    /// <summary>
    /// Removes an object by name alone. Meshes also have their own DeleteTriangleMesh path, which
    /// calls the scene's DeleteMesh instead.
    /// </summary>
    public void Delete(string objectName)
    {
        Scene.Delete(objectName);
    }

    /// <summary>
    /// This call sets all four toon settings together. The three methods below each change just one
    /// of them and leave the rest as they are.
    /// </summary>
    public void UpdateToon(bool enabled, RenderLayers baseCanvas, Color3F edgeColor, float detailLevel)
    {
        Scene.UpdateToon(enabled, baseCanvas, edgeColor, detailLevel);
    }

    public void UpdateToonBaseCanvas(RenderLayers baseCanvas)
    {
        Scene.UpdateToonBaseCanvas(baseCanvas);
    }

    public void UpdateToonEdgeColor(Color3F edgeColor)
    {
        Scene.UpdateToonEdgeColor(edgeColor);
    }

    public void UpdateToonDetailLevel(float detailLevel)
    {
        Scene.UpdateToonDetailLevel(detailLevel);
    }

    public void UpdateStereo(bool on)
    {
        Scene.UpdateStereo(on);
    }
    
    public void DeclareMaterial(string materialName, Material material)
    {
        // The scope name stays "DeclareMaterial" even when ModifyMaterial is the caller, so
        // modifications show up in the log under this name.
        using var _ = _logger.Scope($"StellarVizTransactionApi.DeclareMaterial | materialName: {materialName}");
        Scene.AddMaterial(materialName, material);
    }
    
    public void ModifyMaterial(string materialName, Material material)
    {
        // A modification is handled exactly like a new declaration and ends in Scene.AddMaterial.
        // The scene therefore has to accept an existing material name there.
        DeclareMaterial(materialName, material);
    }
}
