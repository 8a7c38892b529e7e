/*
 * Builds the Stellar material handle for a distilled PBR material from the shader graph registered
 * under this material's name. AxF declarations are distilled from a file path looked up in a
 * context map. Other declarations are split into an MDL module and a material name, matched
 * against the distilled material graph cache, and distilled, with a plain PBR material as the
 * fallback when that fails. Channel checks add one more test to the base checks: whether the
 * handle exposes a texture field for the channel. UpdateMaterial rebuilds the handle before the
 * registered items re-apply it.
 */
using System;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.Raytrace.Stellar.Adapter.Utilities;

namespace Daldarix.Raytrace.Stellar.Adapter.Data;


public class StellarVizDistilledPbrMaterial : StellarVizPbrMaterial
{
    public StellarVizDistilledPbrMaterial(string name, StellarVizScene scene, Material material) 
        : base(name, scene, material) { }



    /// <summary>
    /// Checks if given channel is contained in the AxF/MDL
    /// </summary>
    private bool CheckChannel(TextureChannel channel)
    {
        var entry = "";
        switch (channel)
        {
            case TextureChannel.Cutout:
                entry = CutoutEntry;
                break;
            case TextureChannel.Albedo:
                entry = "albedo";
                break;
            case TextureChannel.Specular:
                entry = "specularTint";
                break;
            case TextureChannel.Roughness:
                entry = "roughness";
                break;
            case TextureChannel.Metallic:
                entry = "metallic";
                break;
            case TextureChannel.NormalMap:
                // The hooked (blend) material's normal map is preferred, and the material's own
                // texture data is used only when the hooked one returns null.
                var tex = GetHookedMaterialTextureData(TextureChannel.NormalMap) ?? GetTextureData(TextureChannel.NormalMap);
                // The field name depends on the texture data, so a displacement texture is checked
                // under the displacement entry rather than the normal entry.
                entry = tex.IsDisplacement ? DisplacementEntry : NormalEntry;
                break;
        }

        var isMaterialChannelValid = Handle.HasTextureField(entry);

        return isMaterialChannelValid;
    }

    protected override void CreateMaterial()
    {
        ShaderGraph = StellarVizScene.ShaderGraphs.Get(Name);

        // Every occurrence of "mdl" is removed before the "axf" test and the split below.
        var shader = ShaderGraph.ShaderGraphDecl.Replace("mdl", "");
        if (shader.Contains("axf"))
        {
            // Strips the shader path prefix and the ".axf" extension to form the map key; if the
            // key is missing, Handle is not assigned here.
            var value = ShaderGraph.DeclSourceFile.Replace(@"${shader}/", null).Replace(".axf", null);
            if (StellarVizContext.ShaderToAxFFilesMap.TryGetValue(value, out var axFPath))
            {
                Handle = StellarVizScene.StellarScene.DistillAxFMaterial(axFPath);
            }
        }
        else
        {
            // Empty parts are dropped, so for a declaration a::b::c the parts are a, b, c, the
            // loop builds module "::a::b", and c is the material name; a single-part declaration
            // leaves module empty.
            var moduleSplits = shader.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
            var module = "";

            // split the module string removing the material name
            // e.g. resource://::rpt::Metal::Steel::Brushed::Silver => resource://::rpt::Metal::Steel::Brushed
            for (var i = 0; i < moduleSplits.Length - 1; i++)
            {
                module = module + @"::" + moduleSplits[i];
            }

            // request for material full path from distilled mdl cache e.g. resource://::rpt::Metal::Steel::Brushed::Silver => resource://::rpt::Metal::Steel::Brushed::Silver_8c8f51cff9de8100edba584863eb0b45
            var distilledMdlMatFullNameSplits = StellarVizContext.MaterialGraphCache.Keys.FirstOrDefault(k => k.Contains(module + "::" + moduleSplits[moduleSplits.Length - 1]))?.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries); 
            // The cache lookup takes the first key containing module::name, and the last "::"
            // segment of that key is the distilled material name passed to Stellar.
            try
            {
                // retrieve distilled material
                if (distilledMdlMatFullNameSplits == null)
                    throw new InvalidOperationException($"No distilled material found for {module + @"::" + moduleSplits[moduleSplits.Length - 1]}");
                Handle = StellarVizScene.StellarScene.DistillMdlMaterial(module, distilledMdlMatFullNameSplits[distilledMdlMatFullNameSplits.Length - 1]??"", StellarVizContext.ShaderPaths, 512);
            }
            catch (Exception e)
            {
                Logger.Error($"Failed to distill {module + @"::" + moduleSplits[moduleSplits.Length - 1]}");
                Logger.Error(e);
                // Any exception, including the missing cache entry thrown above, ends in a plain
                // PBR material, so this branch always leaves a non-null Handle.
                Handle = StellarVizScene.StellarScene.CreatePBRMaterial();
            }
        }
    }

    protected override bool ChannelIsValid(TextureChannel channel)
    {
        // Base checks run first, so CheckChannel only queries the handle for channels that pass
        // them.
        if (!base.ChannelIsValid(channel))
            return false;

        return CheckChannel(channel);
    }

    protected override bool BlendChannelIsValid(TextureChannel channel)
    {
        // Same order as ChannelIsValid, applied to the blend material's channels.
        if (!base.BlendChannelIsValid(channel))
            return false;

        return CheckChannel(channel);
    }

    public override void UpdateMaterial()
    {
        //All shaders must be recreated
        CreateMaterial();

        //Trigger all assigned items to update their material as well
        foreach (var item in RegisteredItems)
        {
            // CreateMaterial has replaced Handle, so each registered item must re-point to it; a
            // decal does this by resetting its Stellar material, its UV matrices and its
            // transform.
            item.UpdateMaterial();
        }
    }

}
