/*
 * Builds an AxF material handle from the shader graph registered under the material's name and
 * copies its UV placement settings onto the handle. The AxF file comes from the context's map of
 * shader names to AxF files. Scale, rotation, wrap and sample size are written to each texture
 * slot the handle reports, except for the AdvancedLegacy, Lambert, Metal and Studio material
 * types. The class rejects every texture channel and parameter and ignores mapping and transform
 * requests, so CreateMaterial is where all of its texture placement happens.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.Raytrace.Stellar.Adapter.Extensions;
using System;
using System.Collections.Generic;
using StellarInterop;

using Material = Daldarix.Common.Interfaces.Raytrace.Data.Material;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarVizAxfMaterial : StellarVizMaterial
    {
        /// <summary>
        /// Candidate texture field names. Each is checked with HasTextureField, so a slot the
        /// material lacks is skipped.
        /// </summary>
        public static readonly List<string> TextureSlots = new List<string>() {
            "diffuse_color",
            "specular_color",
            "specular_lobe",
            "sheen_color",
            "sheen_roughness",
            "aniso_rotation",
            "fresnel",
            "transmission_color",
            "normal",
            "clearcoat_ior",
            "clearcoat_normal",
            "clearcoat_roughness",
            "clearcoat_internal_reflection_amount",
            "alpha",
            "brdf_colors",
            "btf_flakes"
        };

        public StellarVizAxfMaterial(string name, StellarVizScene scene, Material material) : base(name, scene, material)
        {
            
        }

        protected override void CreateMaterial()
        {
            ShaderGraph = StellarVizScene.ShaderGraphs.Get(Name);
            // Removing the "${shader}/" prefix and the ".axf" extension gives the key for the file
            // map. For example, "${shader}/carpaint.axf" becomes "carpaint".
            var shaderName = ShaderGraph.DeclSourceFile?.Replace("${shader}/", null).Replace(".axf", null);

            // An existing handle is kept, so the AxF file is only created once.
            if (Handle == null && StellarVizContext.ShaderToAxFFilesMap.TryGetValue(shaderName, out var axfFileName))
            {
                Handle = StellarVizScene.StellarScene.CreateAxF(axfFileName);
            }

            //sanity check
            if (Handle == null)
            {
                // Without a handle none of the later calls can run, so creation stops here when no
                // AxF file matched.
                throw new NullReferenceException();
            }

            // The texture placement settings are applied only to material types outside these
            // four.
            if (Handle.GetMaterialType() != StellarMaterialType.AdvancedLegacy &&
                Handle.GetMaterialType() != StellarMaterialType.Lambert &&
                Handle.GetMaterialType() != StellarMaterialType.Metal && Handle.GetMaterialType() != StellarMaterialType.Studio)
            {
                // A missing scale entry leaves that axis at 1.
                float uscale = 1;
                float vscale = 1;
                if (ShaderGraph.HasEntry("scale_u"))
                {
                    uscale = ShaderGraph.GetFloat("scale_u");
                }

                if (ShaderGraph.HasEntry("scale_v"))
                {
                    vscale = ShaderGraph.GetFloat("scale_v");
                }

                Handle.UpdateTextureScale(new StellarFloat2(uscale, vscale));

                if (ShaderGraph.HasEntry("rotate_uv"))
                {
                    Handle.UpdateTextureRotate(ShaderGraph.GetFloat("rotate_uv"));
                }

                // When the shader has no wrap enum, the native value defaults to 2, the same value
                // the repeat case maps to.
                int wrapMode = 2;
                var modeEnum = ShaderGraph.GetEntry("wrap")?.Value as MdlEnum;
                if (modeEnum != null)
                {
                    wrapMode = modeEnum.CurVal;
                    // The shader's enum order (clip, repeat, mirror, periodic) is remapped to the
                    // native codes 0, 2, 3 and 1. For example, mirror (2) becomes 3. Any other
                    // value throws.
                    switch (wrapMode)
                    {
                        case 0: //clip
                            wrapMode = 0;
                            break;
                        case 1: //repeat
                            wrapMode = 2;
                            break;
                        case 2: //mirror
                            wrapMode = 3;
                            break;
                        case 3: //periodic
                            wrapMode = 1;
                            break;
                        default:
                            throw new Exception("Invalid wrap mode");
                    }
                }

                float sampleSizeU = 1;
                float sampleSizeV = 1;
                // Sample sizes default to 1 per axis and are only read and applied when
                // use_sample_size is true.
                bool useSampleSize = ShaderGraph.GetBool("use_sample_size");
                if (useSampleSize)
                {

                    if (ShaderGraph.HasEntry("sample_size_u"))
                    {
                        sampleSizeU = ShaderGraph.GetFloat("sample_size_u");
                    }
                    
                    if (ShaderGraph.HasEntry("sample_size_v"))
                    {
                        sampleSizeV = ShaderGraph.GetFloat("sample_size_v");
                    }
                }

                var cameraSampleSize = new StellarFloat2(sampleSizeU, sampleSizeV);

                foreach (var slot in TextureSlots)
                {
                    if (Handle.HasTextureField(slot))
                    {
                        // The same wrap mode is used for both texture axes.
                        Handle.UpdateTextureWrap(slot, wrapMode, wrapMode);
                        if(useSampleSize)
                            Handle.UpdateTextureSampleSize(slot, cameraSampleSize);
                    }
                }
            }

            // The base class runs only after the handle exists and its placement values are set.
            base.CreateMaterial();
        }

        protected override void UpdateTextureMapping(TextureChannel channel, TextureData textureData) { }

        protected override void UpdateBlendTextureMapping(TextureChannel channel, TextureData textureData) { }

        protected override void UpdateTextureMapping(string parameter, TextureData textureData) { }

        protected override void UpdateBlendTextureMapping(string parameter, TextureData textureData) { }

        protected override bool ChannelIsValid(TextureChannel channel)
        {
            return false;
        }

        protected override bool BlendChannelIsValid(TextureChannel channel)
        {
            return false;
        }

        protected override bool ChannelIsValid(string parameter)
        {
            return false;
        }

        protected override bool BlendChannelIsValid(string parameter)
        {
            return false;
        }

        protected override void TransformChannel(TextureChannel channel, StellarFloat3 uvX, StellarFloat3 uvY,
            StellarFloat3 uvZ, TextureData textureData = null)
        {
        }

        protected override void TransformBlendChannel(TextureChannel channel, StellarFloat3 uvX, StellarFloat3 uvY,
            StellarFloat3 uvZ, TextureData textureData = null)
        {
        }

        protected override void TransformChannel(string parameter, StellarFloat3 uvX, StellarFloat3 uvY,
            StellarFloat3 uvZ, TextureData textureData = null)
        {
        }

        protected override void TransformBlendChannel(string parameter, StellarFloat3 uvX, StellarFloat3 uvY,
            StellarFloat3 uvZ, TextureData textureData = null)
        {
        }
    }
}
