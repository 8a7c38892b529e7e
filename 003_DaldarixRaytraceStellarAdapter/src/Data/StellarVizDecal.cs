using System;

using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.Raytrace.Stellar.Adapter.Utilities;

namespace Daldarix.Raytrace.Stellar.Adapter.Data;

/* Notes: -
 * Decal projectors project the decal onto any geometry in its volume.
 * The UV coordinates of the affected geometry are determined by the projector's parameters and position.
 * When placing a decal projector, consider how much of the geometry you want to be covered.
 * In this example, your UV coordinates must also be specified.
 * To set the bounding box of the projector, use Decal.clip().
 * To determine the world position of your decal, use Decal.transform().
 *
 * NOTE: The Stellar coordinate system is different from the UDrive one.
 * */


public class StellarVizDecal : StellarVizSceneItemTransformable<StellarDecal>, IMaterialAssignable
{
    /// <summary>
    /// Every assignment, including the one in the constructor, raises DecalDataChanged even when
    /// the same instance is set again.
    /// </summary>
    public Decal DecalData
    {
        get { return _decalData; }
        private set
        {
            _decalData = value;
            DecalDataChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public StellarVizMaterial DecalMaterial
    {
        get => _decalMaterial;
        set
        {
            // Same-instance assignment is a no-op so the material's registration list never gets a
            // duplicate entry for this decal.
            if (_decalMaterial == value)
                return;

            // Unregister from the old material before registering with the new one, so only the
            // current material calls back into UpdateMaterial on this decal.
            _decalMaterial?.UnregisterSceneItem(this);
            _decalMaterial = value;
            _decalMaterial?.RegisterSceneItem(this);
        }
    }


    public event EventHandler DecalDataChanged;

    /// <summary>
    /// Subscribes to shader and material events, then pushes the decal to the engine; Dispose
    /// removes both subscriptions.
    /// </summary>
    public StellarVizDecal(string name, StellarVizScene scene, Decal decalData, StellarVizShaders shaders, StellarVizMaterials materials) : base(name, scene)
    {
        DecalData = decalData;

        _shaders = shaders;
        _materials = materials;

        _shaders.InvokeShaderDataChanged += ShaderDataChanged;
        _materials.MaterialAdded += MaterialAdded;

        SendData();
    }

    protected override void Dispose(bool disposing)
    {
        if (Disposed)
            return;

        // Disposing an item after its scene is gone is treated as a usage error rather than
        // silently ignored.
        if (StellarVizScene.IsDisposed)
            throw new InvalidOperationException("Scene must outlive every Scene item object");

        if (disposing)
        {
            // Clearing the material first unregisters this decal so the material stops calling
            // UpdateMaterial on a disposed handle.
            DecalMaterial = null;
            Handle?.Dispose();
            _shaders.InvokeShaderDataChanged -= ShaderDataChanged;
            _materials.MaterialAdded -= MaterialAdded;
        }

        Disposed = true;
    }

    private void SendData()
    {
        Float3 min, max;
        // Without a "material" entry no handle is created here, so Clip further down needs a
        // Handle from an earlier call and is skipped otherwise.
        if (DecalData.HasEntry("material"))
        {
            var material = _materials.Get(DecalData.GetString("material"));
            // The named material may not exist yet; the flag lets MaterialAdded finish the
            // assignment later, and clipping and UVs are skipped until then.
            if (material == null)
            {
                DecalMaterial = null;
                _assignUpdatedMaterial = true;
                return;
            }
            
            // The engine decal is created only once, from the first resolved material; later calls
            // just swap the material.
            if (Handle is null)
            {
                Handle = StellarVizScene.StellarScene.CreateDecal(material.Handle);
            }
            else
            {
                Handle.SetMaterial(material.Handle);
            }

            DecalMaterial = material;
        }


        //Scale the bounding box. For some reason it's a lot smaller then it should be
        min = new Float3(DecalData.BoundsMin.X / 4f, DecalData.BoundsMin.Y, DecalData.BoundsMin.Z / 4f);
        // X and Z are quartered while Y is kept, e.g. BoundsMin (-8, 2, -4) becomes (-2, 2, -1).
        max = new Float3(DecalData.BoundsMax.X / 4f, DecalData.BoundsMax.Y, DecalData.BoundsMax.Z / 4f);

        // stupid conversion b/c stellar-internal x y z -> our x z y 
        min = new Float3(min.X, min.Z, min.Y);
        // Y and Z are swapped, e.g. (-2, 2, -1) becomes (-2, -1, 2).
        max = new Float3(max.X, max.Z, max.Y);

        if (Handle is null)
            return;

        Handle.Clip(min, max);

        UpdateUVs();
    }

    private void ShaderDataChanged(object sender, EventArgs e)
    {
        var shader = (StellarVizShader)sender;
        // Only the two shaders this decal references affect its UVs; changes to other shaders are
        // ignored.
        if (!shader.Name.Equals(DecalData.CoordinateProjectionReference) &&
            !shader.Name.Equals(DecalData.ProjectionReference)) return;

        if (Handle is null || DecalMaterial is null)
            return;

        UpdateUVs();
    }

    private void MaterialAdded(object sender, string materialName)
    {
        // Acts only while a material lookup in SendData is still pending and the added name
        // matches the decal's entry.
        if (!_assignUpdatedMaterial)
            return;

        if (DecalData.GetString("material") != materialName) 
            return;
        
        // The flag is reset before assigning so that a later add with the same name does not
        // reassign.
        _assignUpdatedMaterial = false;
        DecalMaterial = _materials.Get(materialName);
        SendData();
        WorldTransformChanged();
    }

    private void UpdateUVs()
    {
        var projShader = _shaders.Get(DecalData.ProjectionReference);
        var coordPojShader = _shaders.Get(DecalData.CoordinateProjectionReference);
        
        // Both referenced shaders must exist; a missing one fails here with a null dereference.
        var matrix = projShader.FunctionData.GetMatrix44("transform");
        var projectionTypeEntry = coordPojShader.FunctionData.GetInt("projection_type");
        
        Handle.SetProjectionType(projectionTypeEntry);

        // The same UV matrix goes to the fixed channels of the main and blend textures and then to
        // every named PBR parameter, so all layers stay aligned.
        var projectedUVMatrix = StellarDecalUtils.CalculateUVTransformMatrix(projectionTypeEntry, matrix, false);

        //Cutout
        DecalMaterial.UpdateTextureUVMatrix(TextureChannel.Cutout, projectedUVMatrix);

        //Diffuse 
        DecalMaterial.UpdateTextureUVMatrix(TextureChannel.Albedo, projectedUVMatrix);

        //Blend Cutout
        DecalMaterial.UpdateBlendTextureUVMatrix(TextureChannel.Cutout, projectedUVMatrix);

        //Blend Diffuse 
        DecalMaterial.UpdateBlendTextureUVMatrix(TextureChannel.Albedo, projectedUVMatrix);

        //Blend Specular 
        DecalMaterial.UpdateBlendTextureUVMatrix(TextureChannel.Specular, projectedUVMatrix);

        //Blend Normal Map
        DecalMaterial.UpdateBlendTextureUVMatrix(TextureChannel.NormalMap, projectedUVMatrix);

        if (DecalMaterial.Material?.UserMaterial is DsPbrMaterial pbrMat)
        {
            foreach (var texture in pbrMat.MaterialParameterItemList)
            {
                DecalMaterial.UpdateTextureUVMatrix(texture.ParameterName, projectedUVMatrix);
            }
        }

        if (DecalMaterial.HookedMaterial?.Material?.UserMaterial is DsPbrMaterial blendPbrMat)
        {
            foreach (var texture in blendPbrMat.MaterialParameterItemList)
            {
                DecalMaterial.UpdateBlendTextureUVMatrix(texture.ParameterName, projectedUVMatrix);
            }
        }
    }


    public void Modify(Decal decal)
    {
        DecalData = decal;

        SendData();
    }

    public override unsafe void WorldTransformChanged()
    {
        // A decal whose material is not resolved yet has no Handle to move.
        if (Handle is null)
            return;

        // Recomputes the projector from the current Position and the projection shader's transform
        // each time the item moves.
        var matrix = _shaders.Get(DecalData.ProjectionReference).FunctionData.GetMatrix44("transform");
        var projectionTypeEntry = _shaders.Get(DecalData.CoordinateProjectionReference).FunctionData.GetInt("projection_type");

        //Apply any rotation autocorrections and create a decal projection
        var projectedTransform = StellarDecalUtils.CalculateDecalProjectorTransforms(projectionTypeEntry, Position, matrix);

        // The unmanaged matrix struct must stay alive until Transform has read through its
        // pointer; the using declaration releases it at method exit.
        using var projectedTransformStruct = StellarMatrixStruct.ToStellarMatrixStruct(projectedTransform.ToMatrix44());
        Handle.Transform((float*)projectedTransformStruct.StructPtr);
    }


    public override void AttributesChanged() { }


    /// <summary>
    /// Called by the material after it rebuilds its handle: rebinds the new handle, then reapplies
    /// UVs and transform.
    /// </summary>
    public void UpdateMaterial()
    {
        Handle.SetMaterial(DecalMaterial.Handle);
        UpdateUVs();
        WorldTransformChanged();
    }


    private readonly StellarVizShaders _shaders;
    private readonly StellarVizMaterials _materials;
    private Decal _decalData;
    private StellarVizMaterial _decalMaterial;
    private bool _assignUpdatedMaterial;
}
