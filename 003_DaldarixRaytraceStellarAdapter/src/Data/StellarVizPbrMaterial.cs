/*
 * Builds a Stellar engine PBR material from the scene's user material and keeps its parameters and
 * texture bindings up to date. CreateMaterial looks up the shader graph stored under the
 * material's name, picks a source material (the hooked material for decals) and dispatches on its
 * type to one Create* method, which creates Handle and fills it from the source material's fields,
 * from fixed values or from the shader graph. The DsPbr, default and Modify paths send each named
 * value through AssignParameter, where a shader graph entry overrides the value passed in. The
 * texture methods map texture channels or parameter names to engine parameter names, then push UV
 * matrices, scale and offset, and wrap modes from the matching texture lookup shader onto Handle,
 * which must already exist.
 */
using System;
using System.Linq;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Asset;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Raytrace.Data.DsPbr;
using Daldarix.LocalizationResources;
using Daldarix.Raytrace.Stellar.Adapter.Extensions;
using SharpDX.Direct3D11;
using StellarEngine;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public partial class StellarVizPbrMaterial : StellarVizMaterial
    {
        /// <summary>
        /// Only forwards to the base constructor; the engine material itself is built later by
        /// CreateMaterial, not here.
        /// </summary>
        public StellarVizPbrMaterial(string name, StellarVizScene scene, Daldarix.Common.Interfaces.Raytrace.Data.Material material)
            : base(name, scene, material)
        {
        }

        // Override PBR-specific parameters
        protected override string CutoutEntry => "cutoutOpacity";
        /// <summary>
        /// These keys serve both as shader graph entry names (CutoutEntry is read with GetFloat)
        /// and as engine parameter names passed to Handle's Update* calls. The string-based texture
        /// methods compare incoming parameter names against them, so a changed key must match on
        /// both sides.
        /// </summary>
        protected override string DisplacementEntry => "displacement";
        protected override string NormalEntry => "normal";

        /// <summary>
        /// Each Create* branch assigns a new Handle from the scene, so a later call replaces the
        /// engine material rather than editing the old one.
        /// </summary>
        protected override void CreateMaterial()
        {
            // Read again on every call and kept in a field. The PbrMaterial path and several other
            // branches read values from it without a null check; only CreateDefaultMaterial tests
            // it for null.
            ShaderGraph = StellarVizScene.ShaderGraphs.Get(Name);
            
            // A missing material or user material, or a ToonMaterial, gets the default PBR
            // material, which is filled only from the shader graph.
            if ((Material?.UserMaterial == null) || (Material.UserMaterial is ToonMaterial))
            {
                // This path returns before ApplyTexturesToPbr, so the default material gets no
                // texture pass from this method.
                CreateDefaultMaterial();
                return;
            }

            // At this point the user material is known to be non-null because of the return above.
            var material = Material?.UserMaterial;
            if (material == null)
                return;

            // A decal takes its settings from the material it is hooked onto. The null and
            // ToonMaterial test above ran on the decal's own material, not on this one; if the
            // hooked user material matches none of the types below, no Create* method runs.
            if (IsDecalMaterial && (HookedMaterial != null))
                material = HookedMaterial.Material.UserMaterial;

            // The first matching branch wins, so a type that derives from another listed type has
            // to be tested before its base type. EmissiveMaterial and ColorMaterial both end in
            // CreateColorMaterial, and DsPbrMaterial is tested ahead of PbrMaterial.
            if (material is AnisotropicMaterial)
            {
                CreateAnisotropicMaterial(material as AnisotropicMaterial);
            }
            else if (material is EmissiveMaterial)
            {
                CreateColorMaterial(material as EmissiveMaterial);
            }
            else if (material is ColorMaterial)
            {
                CreateColorMaterial(material as ColorMaterial);
            }
            else if (material is GlassMaterial)
            {
                CreateGlassMaterial(material as GlassMaterial);
            }
            else if (material is PlasticMaterial)
            {
                CreatePlasticMaterial(material as PlasticMaterial);
            }
            else if (material is MetalMaterial)
            {
                CreateMetalMaterial(material as MetalMaterial);
            }
            else if (material is MetallicPaintMaterial)
            {
                CreateMetallicPaintMaterial(material as MetallicPaintMaterial);
            }
            else if (material is MatteMaterial)
            {
                CreateMatteMaterial(material as MatteMaterial);
            }
            else if (material is GenericMaterial)
            {
                CreateGenericMaterial(material as GenericMaterial);
            }
            else if (material is PaintMaterial)
            {
                CreatePaintMaterial(material as PaintMaterial);
            }
            else if (material is BackscatterMaterial)
            {
                CreateBackscatterMaterial(material as BackscatterMaterial);
            }
            else if (material is SubsurfaceMaterial)
            {
                CreateSubsurfaceMaterial(material as SubsurfaceMaterial);
            }
            else if (material is DsPbrMaterial)
            {
                CreatePbrMaterial(material as DsPbrMaterial);
            }
            else if (material is PbrMaterial)
            {
                CreatePbrMaterial(material as PbrMaterial);
            }
            else if (material is GenericMdlMaterial)
            {
                CreatePbrMaterial(material as GenericMdlMaterial);
            }
            else if (material is ThinFilmMaterial)
            {
                CreateThinFilmMaterial(material as ThinFilmMaterial);
            }

            // Runs after the dispatch so that the texture settings are applied to the Handle that
            // was just created.
            ApplyTexturesToPbr();
        }

        /// <summary>
        /// Applies a set of changed attributes to the existing Handle without rebuilding it. Each
        /// value goes through AssignParameter, so a shader graph entry of the same name still
        /// overrides the value passed in.
        /// </summary>
        protected override void Modify(AttributeSet attributes)
        {
            // The type and uniform flags come from the first known DsPbr material id, whatever the
            // actual subtype is. First throws if the parser lists no ids.
            var definitionInfo = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo(DsPbrMaterialDefinitionParser.MaterialIds.First());
            foreach (var parm in attributes.Attributes.Keys)
            {
                // Filter out known unsupported parameters
                if (Array.IndexOf(StellarVizMaterial.UnsupportedParameters, parm) != -1)
                {
                    // Skipped names never reach the definition lookup below, so they need not be
                    // defined there.
                    continue;
                }

                // Unlike CreateDefaultMaterial, this lookup does not test whether the name exists,
                // so every attribute that passes the filter must be defined in that first
                // definition.
                GenericMaterialParameterAttributeEntry attributeEntry = definitionInfo.GenericMaterialAttributeSet.Attributes[parm];

                AssignParameter(parm, attributes.Attributes[parm].Value, attributeEntry.IsUniform);
            }

            // The texture pass runs after all scalar and color parameters have been assigned.
            ApplyTexturesToPbr(attributes);
        }

        /// <summary>
        /// Every value except EnableFlakes comes from the shader graph under fixed entry names;
        /// none of the PbrMaterial's own fields are read. Each value is wrapped in a scene-created
        /// param object before it is set on Handle.
        /// </summary>
        private void CreatePbrMaterial(PbrMaterial pbrMaterial)
        {
            // The calls below use the as-cast with ?., so if the created handle is not a
            // StellarPBRMaterial they do nothing, and no error is raised.
            Handle = StellarVizScene.StellarScene.CreatePBRMaterial();

            Color3F albedo = ShaderGraph.GetColor3F("albedo");
            StellarSpectrumParam Kd = StellarVizScene.StellarScene.CreateSpectrumParam(albedo.R, albedo.G, albedo.B);
            (Handle as StellarPBRMaterial)?.SetAlbedo(Kd);

            Color3F specularTint = ShaderGraph.GetColor3F("specularTint");
            StellarSpectrumParam specularTintSpec = StellarVizScene.StellarScene.CreateSpectrumParam(specularTint.R, specularTint.G, specularTint.B);
            (Handle as StellarPBRMaterial)?.SetSpecularTint(specularTintSpec);

            Color3F emissionColor = ShaderGraph.GetColor3F("emissionColor");
            float emissionValue = ShaderGraph.GetFloat("emissionValue");
            StellarSpectrumParam emission = StellarVizScene.StellarScene.CreateSpectrumParam(emissionColor.R, emissionColor.G, emissionColor.B);
            (Handle as StellarPBRMaterial)?.SetEmission(emission, emissionValue);

            float specularity = ShaderGraph.GetFloat("specular");
            StellarFloatParam Ksp = StellarVizScene.StellarScene.CreateFloatParam(specularity);
            (Handle as StellarPBRMaterial)?.SetSpecular(Ksp);

            float metallicness = ShaderGraph.GetFloat("metallic");
            StellarFloatParam Km = StellarVizScene.StellarScene.CreateFloatParam(metallicness);
            (Handle as StellarPBRMaterial)?.SetMetallic(Km);

            float roughness = ShaderGraph.GetFloat("roughness");
            StellarFloatParam Kr = StellarVizScene.StellarScene.CreateFloatParam(roughness);
            (Handle as StellarPBRMaterial)?.SetRoughness(Kr);

            float transparency = ShaderGraph.GetFloat("transparency");
            StellarFloatParam Kt = StellarVizScene.StellarScene.CreateFloatParam(transparency);
            (Handle as StellarPBRMaterial)?.SetTransparency(Kt);

            float clearcoat = ShaderGraph.GetFloat("clearcoat");
            float clearcoatRoughness = ShaderGraph.GetFloat("clearcoatRoughness");
            StellarFloatParam Kcc = StellarVizScene.StellarScene.CreateFloatParam(clearcoat);
            StellarFloatParam Kccr = StellarVizScene.StellarScene.CreateFloatParam(clearcoatRoughness);
            // A new normal sampler is created for the coating on each build; no shader graph value
            // feeds it here.
            StellarNormalSampler Kccn = StellarVizScene.StellarScene.CreateNormalSampler();
            (Handle as StellarPBRMaterial)?.SetCoating(Kcc, Kccr, Kccn);

            // The thinWalled flag picks one of two mutually exclusive modes; exactly one of them
            // is called.
            if (ShaderGraph.GetBool("thinWalled"))
            {
                (Handle as StellarPBRMaterial)?.MakeThinWalled();
            }
            else
            {
                (Handle as StellarPBRMaterial)?.MakeVolume();
            }

            float ior = ShaderGraph.GetFloat("ior");
            (Handle as StellarPBRMaterial)?.SetIOR(ior);

            var attenuationColor = ShaderGraph.GetColor3F("attenuationColor");
            float attenuationDistance = ShaderGraph.GetFloat("attenuationDistance");
            StellarSpectrum attenuationSpec = StellarVizScene.StellarScene.CreateSpectrum(attenuationColor.R, attenuationColor.G, attenuationColor.B);
            (Handle as StellarPBRMaterial)?.SetAttenuation(attenuationSpec, attenuationDistance);

            // When the graph has no cutout entry, the default of 1 is used.
            float cutoutOpacity = ShaderGraph.GetFloat(CutoutEntry, 1f);
            StellarFloatParam Kco = StellarVizScene.StellarScene.CreateFloatParam(cutoutOpacity);
            (Handle as StellarPBRMaterial)?.SetCutoutOpacity(Kco);

            // Flake parameters are set only when the source material enables flakes; otherwise
            // SetFlakes is not called at all.
            if (pbrMaterial.EnableFlakes)
            {
                float flakeSize = ShaderGraph.GetFloat("flakeSize");
                float flakeCoverage = ShaderGraph.GetFloat("flakeCoverage");
                float flakeRoughness = ShaderGraph.GetFloat("flakeRoughness");

                StellarFloatParam Kfc = StellarVizScene.StellarScene.CreateFloatParam(flakeCoverage);
                StellarFloatParam Kfs = StellarVizScene.StellarScene.CreateFloatParam(flakeSize);
                StellarFloatParam Kfr = StellarVizScene.StellarScene.CreateFloatParam(flakeRoughness);

                // The spectrum passed alongside the flake coverage, size and roughness is fixed at
                // zero on every channel.
                StellarSpectrumParam Kfq = StellarVizScene.StellarScene.CreateSpectrumParam(0f, 0f, 0f); // Black for now...
                (Handle as StellarPBRMaterial)?.SetFlakes(Kfc, Kfq, Kfs, Kfr);
            }

            float sheen = ShaderGraph.GetFloat("sheen");
            StellarFloatParam Ksh = StellarVizScene.StellarScene.CreateFloatParam(sheen);
            // The sheen tint is fixed at zero on every channel; only the sheen amount comes from
            // the shader graph.
            StellarSpectrumParam KsT = StellarVizScene.StellarScene.CreateSpectrumParam(0, 0, 0);
            (Handle as StellarPBRMaterial)?.SetSheen(KsT, Ksh);
        }

        /// <summary>
        /// Maps the fields of the generic MDL material straight onto PBR parameters; only the
        /// cutout opacity comes from the shader graph. The base color is Lerp(DiffuseColor,
        /// TransparencyColor, PbrTransparency), so the more transparent the material is, the more
        /// the base color moves toward the transparency color.
        /// </summary>
        private void CreatePbrMaterial(GenericMdlMaterial mdlMaterial)
        {
            Handle = StellarVizScene.StellarScene.CreatePBRMaterial();

            // PBR Base color: DiffuseColor + TransparencyColor
            Color3F baseColor = Color3F.Lerp(mdlMaterial.DiffuseColor, mdlMaterial.TransparencyColor, mdlMaterial.PbrTransparency);
            StellarSpectrumParam albedo = StellarVizScene.StellarScene.CreateSpectrumParam(baseColor.R, baseColor.G, baseColor.B);
            (Handle as StellarPBRMaterial)?.SetAlbedo(albedo);

            // PBR Specular: SpecularColor
            StellarSpectrumParam specularTint = StellarVizScene.StellarScene.CreateSpectrumParam(mdlMaterial.SpecularColor.R, mdlMaterial.SpecularColor.G, mdlMaterial.SpecularColor.B);
            (Handle as StellarPBRMaterial)?.SetSpecularTint(specularTint);

            // PBR Specular Level: PbrSpecular
            StellarFloatParam specularity = StellarVizScene.StellarScene.CreateFloatParam(mdlMaterial.PbrSpecular);
            (Handle as StellarPBRMaterial)?.SetSpecular(specularity);

            // Roughness: SpecularRoughness
            StellarFloatParam Kr = StellarVizScene.StellarScene.CreateFloatParam(mdlMaterial.SpecularRoughness);
            (Handle as StellarPBRMaterial)?.SetRoughness(Kr);

            // IOR
            (Handle as StellarPBRMaterial)?.SetIOR(mdlMaterial.IndexOfRefraction);

            // PBR Metallic: PbrMetallic
            StellarFloatParam metalness = StellarVizScene.StellarScene.CreateFloatParam(mdlMaterial.PbrMetallic);
            (Handle as StellarPBRMaterial)?.SetMetallic(metalness);

            // PBR Clearcoat: PbrClearcoatAmount
            StellarFloatParam clearcoat = StellarVizScene.StellarScene.CreateFloatParam(mdlMaterial.PbrClearcoatAmount);
            // The coating roughness comes from ClearcoatRoughness, while the amount comes from
            // PbrClearcoatAmount.
            StellarFloatParam clearcoatRoughness = StellarVizScene.StellarScene.CreateFloatParam(mdlMaterial.ClearcoatRoughness);
            StellarNormalSampler clearcoatNormal = StellarVizScene.StellarScene.CreateNormalSampler();
            (Handle as StellarPBRMaterial)?.SetCoating(clearcoat, clearcoatRoughness, clearcoatNormal);

            // PBR opacity: PbrTransparency
            StellarFloatParam transparency = StellarVizScene.StellarScene.CreateFloatParam(mdlMaterial.PbrTransparency);
            (Handle as StellarPBRMaterial)?.SetTransparency(transparency);

            // SubSurface color: SubSurfaceColor
            StellarSpectrum SSColor = StellarVizScene.StellarScene.CreateSpectrum(mdlMaterial.SubSurfaceColor.R, mdlMaterial.SubSurfaceColor.G, mdlMaterial.SubSurfaceColor.B);
            (Handle as StellarPBRMaterial)?.SetSubsurfaceColor(SSColor);

            // Attenuation and the volume or thin-walled mode are set only for a transparent
            // material. With PbrTransparency at 0, neither MakeVolume nor MakeThinWalled is called
            // here.
            if (mdlMaterial.PbrTransparency > 0.0f)
            {
                // Density: PbrColorDensity
                StellarSpectrum attenuation = StellarVizScene.StellarScene.CreateSpectrum(mdlMaterial.AttenuationColor.R, mdlMaterial.AttenuationColor.G, mdlMaterial.AttenuationColor.B);

                (Handle as StellarPBRMaterial)?.SetAttenuation(attenuation, mdlMaterial.PbrColorDensity);

                // A two-sided transparent material is made a volume, and a one-sided one is made
                // thin-walled, the same choice that CreateGlassMaterial makes.
                if (mdlMaterial.TwoSidedRendering)
                {
                    (Handle as StellarPBRMaterial)?.MakeVolume();
                }
                else
                {
                    (Handle as StellarPBRMaterial)?.MakeThinWalled();
                }
            }

            // Defaults to 1 when the graph has no cutout entry, as in the other shader-graph
            // reads.
            float cutoutOpacity = ShaderGraph.GetFloat(CutoutEntry, 1f);
            StellarFloatParam Kco = StellarVizScene.StellarScene.CreateFloatParam(cutoutOpacity);
            (Handle as StellarPBRMaterial)?.SetCutoutOpacity(Kco);
        }

        /// <summary>
        /// The handle is created with the definition's major version. Each parameter in the
        /// material's list is assigned only if the chosen definition declares it; undeclared names
        /// are dropped without error. The parameter's value type then decides how AssignParameter
        /// passes it to the engine.
        /// </summary>
        private void CreatePbrMaterial(DsPbrMaterial dspbrMaterial)
        {
            Handle = StellarVizScene.StellarScene.CreatePBRMaterial(dspbrMaterial.MaterialDefinitionInfo.MajorVersion);

            var materialDefInfo = dspbrMaterial.MaterialDefinitionInfo;
            if (DsPbrMaterialDefinitionParser.MaterialIds.Contains(dspbrMaterial.MaterialSubType) == false)
            {
                // An unknown subtype falls back to the default definition, so its parameter names
                // are checked against that definition.
                materialDefInfo = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo(DsPbrMaterialDefinitionParser.DefaultMaterialId);
            }
            else if ((materialDefInfo.MajorVersion > DsPbrMaterialDefinitionParser.CurrentMajorVersion) || (materialDefInfo.MinorVersion > DsPbrMaterialDefinitionParser.CurrentMinorVersion))
            {
                // We have a version of the material that we don't handle...
                materialDefInfo = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo(dspbrMaterial.MaterialSubType);
            }

            var materialDefinedParameters = materialDefInfo.GenericMaterialAttributeSet.Attributes;
            foreach (var parmItem in dspbrMaterial.MaterialParameterItemList)
            {
                if (materialDefinedParameters.ContainsKey(parmItem.ParameterName))
                {
                    bool isUniform = materialDefinedParameters[parmItem.ParameterName].IsUniform;

                    object parameterValue = parmItem.ParameterValue;
                    // A shader graph entry with the same name still overrides parameterValue
                    // inside AssignParameter.
                    AssignParameter(parmItem.ParameterName, parameterValue, isUniform);
                }
            }
        }

        /// <summary>
        /// Builds a handle filled only from the shader graph. With no graph, the handle is created
        /// and no parameter is assigned here.
        /// </summary>
        private void CreateDefaultMaterial()
        {
            Handle = StellarVizScene.StellarScene.CreatePBRMaterial();

            if (ShaderGraph != null)
            {
                var materialDefinedParameters = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo(DsPbrMaterialDefinitionParser.DefaultMaterialId).GenericMaterialAttributeSet.Attributes;
                // Shader graph keys that the default DsPbr definition does not declare are
                // skipped; TryGetValue keeps an unknown key from throwing.
                foreach (var parm in ShaderGraph.Attributes.Keys)
                {
                    GenericMaterialParameterAttributeEntry attributeEntry;
                    if (materialDefinedParameters.TryGetValue(parm, out attributeEntry))
                    {
                        // The value is null on purpose: AssignParameter replaces it with the
                        // shader graph entry when HasEntry finds the name. If HasEntry does not
                        // find it, the null falls through every type test and reaches the
                        // NotImplementedException at the end.
                        AssignParameter(parm, null, attributeEntry.IsUniform);
                    }
                }
            }
        }

        /// <summary>
        /// Anisotropic surfaces are approximated as fully metallic with no specular layer. The
        /// source roughness is doubled, so 0.3 becomes 0.6. The IOR is fixed at 1 and no cutout
        /// factor is applied.
        /// </summary>
        private void CreateAnisotropicMaterial(AnisotropicMaterial anisotropicMaterial)
        {
            Handle = StellarVizScene.StellarScene.CreatePBRMaterial();

            StellarSpectrumParam Kd1 = StellarVizScene.StellarScene.CreateSpectrumParam(anisotropicMaterial.GetPrimaryColoring().R, anisotropicMaterial.GetPrimaryColoring().G, anisotropicMaterial.GetPrimaryColoring().B);
            (Handle as StellarPBRMaterial)?.SetAlbedo(Kd1);

            StellarFloatParam Km = StellarVizScene.StellarScene.CreateFloatParam((float)1.0);
            (Handle as StellarPBRMaterial)?.SetMetallic(Km);

            StellarFloatParam Ksp = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetSpecular(Ksp);

            // The factor of 2 is also applied in CreateMetalMaterial.
            StellarFloatParam Kr = StellarVizScene.StellarScene.CreateFloatParam(anisotropicMaterial.Roughness * 2);
            (Handle as StellarPBRMaterial)?.SetRoughness(Kr);

            StellarFloatParam Kt = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetTransparency(Kt);

            (Handle as StellarPBRMaterial)?.SetIOR((float)1.0);
        }

        /// <summary>
        /// Unlike the anisotropic path, the roughness is passed through unscaled and the IOR comes
        /// from the material.
        /// </summary>
        private void CreateBackscatterMaterial(BackscatterMaterial backScatterMaterial)
        {
            Handle = StellarVizScene.StellarScene.CreatePBRMaterial();

            StellarSpectrumParam Kd1 = StellarVizScene.StellarScene.CreateSpectrumParam(backScatterMaterial.GetPrimaryColoring().R, backScatterMaterial.GetPrimaryColoring().G, backScatterMaterial.GetPrimaryColoring().B);
            (Handle as StellarPBRMaterial)?.SetAlbedo(Kd1);

            StellarFloatParam Km = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetMetallic(Km);

            StellarFloatParam Ksp = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetSpecular(Ksp);

            StellarFloatParam Kr = StellarVizScene.StellarScene.CreateFloatParam(backScatterMaterial.Roughness);
            (Handle as StellarPBRMaterial)?.SetRoughness(Kr);

            StellarFloatParam Kt = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetTransparency(Kt);

            (Handle as StellarPBRMaterial)?.SetIOR(backScatterMaterial.IndexOfRefraction);
        }

        /// <summary>
        /// A flat color with metallic, specular, roughness and transparency all 0 and an IOR of 1,
        /// plus an emission layer taken from EmissiveColor.
        /// </summary>
        private void CreateColorMaterial(ColorMaterial colorMaterial)
        {
            Handle = StellarVizScene.StellarScene.CreatePBRMaterial();

            StellarSpectrumParam Kd1 = StellarVizScene.StellarScene.CreateSpectrumParam(colorMaterial.Color.R, colorMaterial.Color.G, colorMaterial.Color.B);
            (Handle as StellarPBRMaterial)?.SetAlbedo(Kd1);

            StellarFloatParam Km = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetMetallic(Km);

            StellarFloatParam Ksp = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetSpecular(Ksp);

            StellarFloatParam Kr = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetRoughness(Kr);

            StellarFloatParam Kt = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetTransparency(Kt);

            (Handle as StellarPBRMaterial)?.SetIOR((float)1.0);

            // Emission

            Kd1 = StellarVizScene.StellarScene.CreateSpectrumParam(colorMaterial.EmissiveColor.R, colorMaterial.EmissiveColor.G, colorMaterial.EmissiveColor.B);
            (Handle as StellarPBRMaterial)?.SetEmission(Kd1, colorMaterial.EmissiveColor.ToColor3F().Average());
        }

        /// <summary>
        /// Specular strength and transparency are single floats made by averaging color channels.
        /// Transparency is also multiplied by the shader graph cutout, so a cutout of 0.5 halves
        /// it.
        /// </summary>
        private void CreateGenericMaterial(GenericMaterial genericMaterial)
        {
            Handle = StellarVizScene.StellarScene.CreatePBRMaterial();

            StellarSpectrumParam Kd1 = StellarVizScene.StellarScene.CreateSpectrumParam(genericMaterial.DiffuseColor.R, genericMaterial.DiffuseColor.G, genericMaterial.DiffuseColor.B);
            (Handle as StellarPBRMaterial)?.SetAlbedo(Kd1);

            StellarFloatParam Km = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetMetallic(Km);

            StellarFloatParam Ksp = StellarVizScene.StellarScene.CreateFloatParam(genericMaterial.SpecularColor.Average());
            (Handle as StellarPBRMaterial)?.SetSpecular(Ksp);

            StellarFloatParam Kr = StellarVizScene.StellarScene.CreateFloatParam(genericMaterial.Roughness);
            (Handle as StellarPBRMaterial)?.SetRoughness(Kr);

            StellarFloatParam Kt = StellarVizScene.StellarScene.CreateFloatParam(genericMaterial.TransparencyColor.Average() * ShaderGraph.GetFloat(CutoutEntry, 1f));
            (Handle as StellarPBRMaterial)?.SetTransparency(Kt);

            (Handle as StellarPBRMaterial)?.SetIOR(genericMaterial.IndexOfRefraction);
        }

        /// <summary>
        /// Glass is fully specular and fully transparent, scaled by the cutout: a cutout of 0.4
        /// gives a transparency of 0.4, and a missing cutout entry gives 1. Metallic is 0 and the
        /// albedo is the glass color.
        /// </summary>
        private void CreateGlassMaterial(GlassMaterial glassMaterial)
        {
            Handle = StellarVizScene.StellarScene.CreatePBRMaterial();

            StellarSpectrumParam Kd1 = StellarVizScene.StellarScene.CreateSpectrumParam(glassMaterial.GlassColor.R, glassMaterial.GlassColor.G, glassMaterial.GlassColor.B);
            (Handle as StellarPBRMaterial)?.SetAlbedo(Kd1);

            StellarFloatParam Km = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetMetallic(Km);

            StellarFloatParam Ksp = StellarVizScene.StellarScene.CreateFloatParam(1f);
            (Handle as StellarPBRMaterial)?.SetSpecular(Ksp);

            StellarFloatParam Kr = StellarVizScene.StellarScene.CreateFloatParam(glassMaterial.Roughness);
            (Handle as StellarPBRMaterial)?.SetRoughness(Kr);

            StellarFloatParam Kt = StellarVizScene.StellarScene.CreateFloatParam(1f * ShaderGraph.GetFloat(CutoutEntry, 1f));
            (Handle as StellarPBRMaterial)?.SetTransparency(Kt);

            (Handle as StellarPBRMaterial)?.SetIOR(glassMaterial.IndexOfRefraction);

            // A two-sided mesh is treated as a closed volume, and a one-sided one as a thin shell.
            if (glassMaterial.TwoSidedRendering)
            {
                (Handle as StellarPBRMaterial)?.MakeVolume();
            }
            else
            {
                (Handle as StellarPBRMaterial)?.MakeThinWalled();
            }
        }

        /// <summary>
        /// Matte sets metallic, specular and roughness to 0 and the IOR to 1; SetTransparency is
        /// not called on this path.
        /// </summary>
        private void CreateMatteMaterial(MatteMaterial matteMaterial)
        {
            Handle = StellarVizScene.StellarScene.CreatePBRMaterial();

            StellarSpectrumParam Kd1 = StellarVizScene.StellarScene.CreateSpectrumParam(matteMaterial.DiffuseColor.R, matteMaterial.DiffuseColor.G, matteMaterial.DiffuseColor.B);
            (Handle as StellarPBRMaterial)?.SetAlbedo(Kd1);

            StellarFloatParam Km = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetMetallic(Km);

            StellarFloatParam Ksp = StellarVizScene.StellarScene.CreateFloatParam((float)0);
            (Handle as StellarPBRMaterial)?.SetSpecular(Ksp);

            StellarFloatParam Kr = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetRoughness(Kr);

            (Handle as StellarPBRMaterial)?.SetIOR(1f);
        }

        /// <summary>
        /// Metallic is kept at 0 and specular at 1 for this type; only the roughness and IOR come
        /// from the source material.
        /// </summary>
        private void CreateMetallicPaintMaterial(MetallicPaintMaterial metallicPaintMaterial)
        {
            Handle = StellarVizScene.StellarScene.CreatePBRMaterial();

            StellarSpectrumParam Kd1 = StellarVizScene.StellarScene.CreateSpectrumParam(metallicPaintMaterial.DiffuseColor.R, metallicPaintMaterial.DiffuseColor.G, metallicPaintMaterial.DiffuseColor.B);
            (Handle as StellarPBRMaterial)?.SetAlbedo(Kd1);

            StellarFloatParam Km = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetMetallic(Km);

            StellarFloatParam Ksp = StellarVizScene.StellarScene.CreateFloatParam((float)1);
            (Handle as StellarPBRMaterial)?.SetSpecular(Ksp);

            StellarFloatParam Kr = StellarVizScene.StellarScene.CreateFloatParam((float)metallicPaintMaterial.Roughness);
            (Handle as StellarPBRMaterial)?.SetRoughness(Kr);

            StellarFloatParam Kt = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetTransparency(Kt);

            (Handle as StellarPBRMaterial)?.SetIOR(metallicPaintMaterial.IndexOfRefraction);
        }

        /// <summary>
        /// Metal is fully metallic, with the reflection color used as the albedo and the roughness
        /// doubled, so 0.25 becomes 0.5. SetIOR is not called on this path.
        /// </summary>
        private void CreateMetalMaterial(MetalMaterial metalMaterial)
        {
            Handle = StellarVizScene.StellarScene.CreatePBRMaterial();

            StellarSpectrumParam Kd1 = StellarVizScene.StellarScene.CreateSpectrumParam(metalMaterial.ReflectionColor.R, metalMaterial.ReflectionColor.G, metalMaterial.ReflectionColor.B);
            (Handle as StellarPBRMaterial)?.SetAlbedo(Kd1);

            StellarFloatParam Km = StellarVizScene.StellarScene.CreateFloatParam((float)1.0);
            (Handle as StellarPBRMaterial)?.SetMetallic(Km);

            StellarFloatParam Ksp = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetSpecular(Ksp);

            StellarFloatParam Kr = StellarVizScene.StellarScene.CreateFloatParam(metalMaterial.Roughness * 2);
            (Handle as StellarPBRMaterial)?.SetRoughness(Kr);

            StellarFloatParam Kt = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetTransparency(Kt);
        }

        /// <summary>
        /// A plain dielectric whose specular strength comes directly from Specularity, not from an
        /// averaged color.
        /// </summary>
        private void CreatePaintMaterial(PaintMaterial paintMaterial)
        {
            Handle = StellarVizScene.StellarScene.CreatePBRMaterial();

            StellarSpectrumParam Kd1 = StellarVizScene.StellarScene.CreateSpectrumParam(paintMaterial.DiffuseColor.R, paintMaterial.DiffuseColor.G, paintMaterial.DiffuseColor.B);
            (Handle as StellarPBRMaterial)?.SetAlbedo(Kd1);

            StellarFloatParam Km = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetMetallic(Km);

            StellarFloatParam Ksp = StellarVizScene.StellarScene.CreateFloatParam(paintMaterial.Specularity);
            (Handle as StellarPBRMaterial)?.SetSpecular(Ksp);

            StellarFloatParam Kr = StellarVizScene.StellarScene.CreateFloatParam(paintMaterial.Roughness);
            (Handle as StellarPBRMaterial)?.SetRoughness(Kr);

            StellarFloatParam Kt = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetTransparency(Kt);

            (Handle as StellarPBRMaterial)?.SetIOR(paintMaterial.IndexOfRefraction);
        }

        /// <summary>
        /// Transparency comes from the averaged colored transparency times the shader graph cutout
        /// (1 when the entry is missing).
        /// </summary>
        private void CreatePlasticMaterial(PlasticMaterial plasticMaterial)
        {
            Handle = StellarVizScene.StellarScene.CreatePBRMaterial();

            StellarSpectrumParam Kd1 = StellarVizScene.StellarScene.CreateSpectrumParam(plasticMaterial.DiffuseColor.R, plasticMaterial.DiffuseColor.G, plasticMaterial.DiffuseColor.B);
            (Handle as StellarPBRMaterial)?.SetAlbedo(Kd1);

            StellarFloatParam Km = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetMetallic(Km);

            StellarFloatParam Ksp = StellarVizScene.StellarScene.CreateFloatParam(plasticMaterial.SpecularColor.Average());
            (Handle as StellarPBRMaterial)?.SetSpecular(Ksp);

            StellarFloatParam Kr = StellarVizScene.StellarScene.CreateFloatParam(plasticMaterial.Roughness);
            (Handle as StellarPBRMaterial)?.SetRoughness(Kr);

            StellarFloatParam Kt = StellarVizScene.StellarScene.CreateFloatParam(plasticMaterial.GetColoredTransparency().Average() * ShaderGraph.GetFloat(CutoutEntry, 1f));
            (Handle as StellarPBRMaterial)?.SetTransparency(Kt);

            (Handle as StellarPBRMaterial)?.SetIOR(plasticMaterial.IndexOfRefraction);
        }

        /// <summary>
        /// Transmission stands in for transparency: its channel average is multiplied by the cutout
        /// value from the shader graph.
        /// </summary>
        private void CreateSubsurfaceMaterial(SubsurfaceMaterial subSurfaceMaterial)
        {
            Handle = StellarVizScene.StellarScene.CreatePBRMaterial();

            StellarSpectrumParam Kd1 = StellarVizScene.StellarScene.CreateSpectrumParam(subSurfaceMaterial.GetPrimaryColoring().R, subSurfaceMaterial.GetPrimaryColoring().G, subSurfaceMaterial.GetPrimaryColoring().B);
            (Handle as StellarPBRMaterial)?.SetAlbedo(Kd1);

            StellarFloatParam Km = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetMetallic(Km);

            StellarFloatParam Ksp = StellarVizScene.StellarScene.CreateFloatParam(subSurfaceMaterial.SpecularColor.Average());
            (Handle as StellarPBRMaterial)?.SetSpecular(Ksp);

            StellarFloatParam Kr = StellarVizScene.StellarScene.CreateFloatParam(subSurfaceMaterial.Roughness);
            (Handle as StellarPBRMaterial)?.SetRoughness(Kr);

            StellarFloatParam Kt = StellarVizScene.StellarScene.CreateFloatParam(subSurfaceMaterial.Transmission.Average() * ShaderGraph.GetFloat(CutoutEntry, 1f));
            (Handle as StellarPBRMaterial)?.SetTransparency(Kt);

            (Handle as StellarPBRMaterial)?.SetIOR(subSurfaceMaterial.IndexOfRefraction);
        }

        /// <summary>
        /// The film's index of refraction is used as the surface IOR, and transparency is fixed at
        /// 0.
        /// </summary>
        private void CreateThinFilmMaterial(ThinFilmMaterial thinFilmMaterial)
        {
            Handle = StellarVizScene.StellarScene.CreatePBRMaterial();

            StellarSpectrumParam Kd1 = StellarVizScene.StellarScene.CreateSpectrumParam(thinFilmMaterial.GetPrimaryColoring().R, thinFilmMaterial.GetPrimaryColoring().G, thinFilmMaterial.GetPrimaryColoring().B);
            (Handle as StellarPBRMaterial)?.SetAlbedo(Kd1);

            StellarFloatParam Km = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetMetallic(Km);

            StellarFloatParam Ksp = StellarVizScene.StellarScene.CreateFloatParam(thinFilmMaterial.SpecularColor.Average());
            (Handle as StellarPBRMaterial)?.SetSpecular(Ksp);

            StellarFloatParam Kr = StellarVizScene.StellarScene.CreateFloatParam(thinFilmMaterial.Roughness);
            (Handle as StellarPBRMaterial)?.SetRoughness(Kr);

            StellarFloatParam Kt = StellarVizScene.StellarScene.CreateFloatParam((float)0.0);
            (Handle as StellarPBRMaterial)?.SetTransparency(Kt);

            (Handle as StellarPBRMaterial)?.SetIOR(thinFilmMaterial.FilmIndexOfRefraction);
        }

        /// <summary>
        /// Writes one named value to the engine material. A shader graph entry of the same name
        /// replaces the value passed in. The runtime type of the result then picks the engine
        /// overload. Non-uniform colors and floats are wrapped in scene-created param objects;
        /// uniform ones are passed as a plain StellarSpectrum or float.
        /// </summary>
        private void AssignParameter(string parameterName, object parameterValue, bool uniform)
        {
            // Because the graph is checked first, values passed in by Modify or by the DsPbr path
            // lose to a graph entry of the same name.
            if (ShaderGraph.HasEntry(parameterName))
            {
                // The shader graph value takes precedence
                parameterValue = ShaderGraph.GetEntry(parameterName).Value;
            }

            // We assign the parameter value to this material
            var material = (StellarPBRMaterial)Handle;

            if (parameterValue is Color3F)
            {
                Color3F color = (Color3F)parameterValue;
                if (!uniform)
                {
                    StellarSpectrumParam spectrum = StellarVizScene.StellarScene.CreateSpectrumParam(color.R, color.G, color.B);
                    material.UpdateParam(parameterName, spectrum);
                }
                else
                {
                    material.UpdateParam(parameterName, new StellarSpectrum(color.R, color.G, color.B));
                }
            }
            else if (parameterValue is float)
            {
                float value = (float)parameterValue;
                if (!uniform)
                {
                    StellarFloatParam paramValue = StellarVizScene.StellarScene.CreateFloatParam(value);
                    material.UpdateParam(parameterName, paramValue);
                }
                else
                {
                    material.UpdateParam(parameterName, value);
                }
            }
            else if (parameterValue is bool)
            {
                // Booleans have no uniform or non-uniform distinction and are passed as they are.
                bool value = (bool)parameterValue;
                material.UpdateParam(parameterName, value);
            }
            else if (parameterValue is DsPbrEnum)
            {
                DsPbrEnum dspbrenum = parameterValue as DsPbrEnum;
                // Only the enum's current value is passed to the engine.
                material.UpdateParam(parameterName, dspbrenum.CurVal);
            }
            else if (parameterValue is Float3)
            {

            }
            else
            {
                // Any other type, including a null value that the shader graph did not replace,
                // ends here.
                throw new NotImplementedException("Implement it!");
            }
        }

        /// <summary>
        /// Maps a texture channel to its engine parameter name, then copies scale and offset from
        /// the channel's texture lookup shader. Colors get three-component values, the bump map
        /// gets normal or displacement scale and offset, and scalar channels get the channel
        /// average. Nothing happens when the channel has no lookup shader.
        /// </summary>
        private void ApplyTextureShaderParameters(TextureChannel channel, TextureData textureData)
        {
            StellarVizShader textureShader = FindTextureLookupShader(channel, textureData);
            if (textureShader == null)
                return;

            string pbrParameter;
            switch (channel)
            {
                case TextureChannel.TransparencyMap:
                    pbrParameter = CutoutEntry;
                    break;
                case TextureChannel.DiffuseMap:
                    pbrParameter = DiffuseEntry;
                    break;
                case TextureChannel.SpecularMap:
                    pbrParameter = "specularTint";
                    break;
                case TextureChannel.Roughness:
                    pbrParameter = "roughness";
                    break;
                case TextureChannel.Metalness:
                    pbrParameter = "metallic";
                    break;
                case TextureChannel.BumpMap:
                    // One bump channel feeds either the displacement or the normal parameter,
                    // depending on the texture data.
                    pbrParameter = !textureData.IsDisplacement ? NormalEntry : DisplacementEntry;
                    break;
                default:
                    throw new NotImplementedException("Implement it");
            }

            // Color channels pass scale and offset as three-component values. Each StellarFloat3
            // is disposed as soon as the update call returns.
            if (channel == TextureChannel.DiffuseMap || channel == TextureChannel.SpecularMap)
            {
                if (textureShader.FunctionData.HasEntry("color_scale"))
                {
                    var val = textureShader.FunctionData.GetColor3F("color_scale");
                    using (var f3 = new StellarFloat3(val.R, val.G, val.B))
                    {
                        Handle.UpdateColorScale(pbrParameter, f3);
                    }
                }
                if (textureShader.FunctionData.HasEntry("color_offset"))
                {
                    var val = textureShader.FunctionData.GetColor3F("color_offset");
                    using (var f3 = new StellarFloat3(val.R, val.G, val.B))
                    {
                        Handle.UpdateColorOffset(pbrParameter, f3);
                    }
                }
            }
            else if (channel == TextureChannel.BumpMap)
            {
                if (textureShader.FunctionData.HasEntry("factor"))
                {
                    float val = textureShader.FunctionData.GetFloat("factor");
                    bool flipU = false;
                    bool flipV = false;
                    // A displacement factor is halved for non-vector maps by AdjustScale (0.8
                    // becomes 0.4). Tangent flips are read only for non-displacement, non-height
                    // maps; height maps keep both flips false.
                    if (textureData.IsDisplacement)
                    {
                        val = AdjustScale(textureData, val);
                    }
                    else if (!textureData.IsHeightMap)
                    {
                        flipU = textureShader.FunctionData.GetBool("flip_tangent_u");
                        flipV = textureShader.FunctionData.GetBool("flip_tangent_v");
                    }
                    Color3F color = new Color3F(val);
                    // A non-vector map keeps only the blue component, with red and green zeroed.
                    if (!textureData.IsVectorMap)
                        color = new Color3F(0, 0, color.B);

                    // Normal maps always get 1 in the third component, whatever the factor was;
                    // only displacement keeps the factor there.
                    if (!textureData.IsDisplacement)
                        color.B = 1.0f;

                    using (var f3 = new StellarFloat3(flipU ? -color.R : color.R, flipV ? -color.G : color.G, color.B))
                    {
                        Handle.UpdateNormalScale(pbrParameter, f3);
                    }
                }
                if (textureShader.FunctionData.HasEntry("offset"))
                {
                    float val = textureShader.FunctionData.GetFloat("offset");

                    // For displacement, half of the raw factor is added to the offset by
                    // AdjustOffset; other bump maps use the offset unchanged.
                    if (textureData.IsDisplacement)
                    {
                        val = AdjustOffset(textureShader, textureData, val);
                    }
                    Color3F color = new Color3F(val);

                    if (!textureData.IsVectorMap)
                        color = new Color3F(0, 0, color.B);

                    using (var f3 = new StellarFloat3(color.R, color.G, color.B))
                    {
                        Handle.UpdateNormalOffset(pbrParameter, f3);
                    }
                }
            }
            else
            {
                if (textureShader.FunctionData.HasEntry("color_scale"))
                {
                    // Roughness textures have their scale halved, so a color_scale averaging 0.6
                    // is set as 0.3. Metalness, cutout and any other scalar channel use the
                    // average unchanged.
                    float channelScale = 1;
                    if (channel == TextureChannel.Roughness)
                        channelScale = 0.5f;

                    var val = textureShader.FunctionData.GetColor3F("color_scale");
                    var v = val.Average();
                    Handle.UpdateValueScale(pbrParameter, v * channelScale);
                }
                if (textureShader.FunctionData.HasEntry("color_offset"))
                {
                    var val = textureShader.FunctionData.GetColor3F("color_offset");
                    var v = val.Average();
                    Handle.UpdateValueOffset(pbrParameter, v);
                }
            }
        }

        /// <summary>
        /// The parameter-name counterpart of the channel version above. The branch depends on the
        /// parameter's value type, and displacement is recognized by name instead of by texture
        /// data. Scalar parameters get no roughness halving here.
        /// </summary>
        private void ApplyTextureShaderParameters(string parameter, TextureData textureData, Type parameterType)
        {
            StellarVizShader textureShader = FindTextureLookupShader(parameter);
            if (textureShader == null)
                return;

            if (parameterType == typeof(Float3))
            {
                if (textureShader.FunctionData.HasEntry("factor"))
                {
                    float val = textureShader.FunctionData.GetFloat("factor");
                    bool flipU = false;
                    bool flipV = false;
                    // Only the displacement parameter is scaled; every other Float3 parameter that
                    // is not a height map reads the tangent flips.
                    if (parameter == DisplacementEntry)
                    {
                        val = AdjustScale(textureData, val);
                    }
                    else if (!textureData.IsHeightMap)
                    {
                        flipU = textureShader.FunctionData.GetBool("flip_tangent_u");
                        flipV = textureShader.FunctionData.GetBool("flip_tangent_v");
                    }
                    Color3F color = new Color3F(val);
                    if (!textureData.IsVectorMap)
                        color = new Color3F(0, 0, color.B);

                    // The normal and the coating normal get 1 in the third component; displacement
                    // keeps its factor there.
                    if (parameter == NormalEntry || parameter == "clearcoatNormal")
                        color.B = 1.0f;

                    using (var f3 = new StellarFloat3(flipU ? -color.R : color.R, flipV ? -color.G : color.G, color.B))
                    {
                        Handle.UpdateNormalScale(parameter, f3);
                    }
                }
                if (textureShader.FunctionData.HasEntry("offset"))
                {
                    float val = textureShader.FunctionData.GetFloat("offset");
                    if (parameter == DisplacementEntry)
                    {
                        val = AdjustOffset(textureShader, textureData, val);
                    }
                    Color3F color = new Color3F(val);
                    if (!textureData.IsVectorMap)
                        color = new Color3F(0, 0, color.B);

                    using (var f3 = new StellarFloat3(color.R, color.G, color.B))
                    {
                        Handle.UpdateNormalOffset(parameter, f3);
                    }
                }
            }
            else if (parameterType == typeof(Color3F))
            {
                if (textureShader.FunctionData.HasEntry("color_scale"))
                {
                    var val = textureShader.FunctionData.GetColor3F("color_scale");
                    using (var f3 = new StellarFloat3(val.R, val.G, val.B))
                    {
                        Handle.UpdateColorScale(parameter, f3);
                    }
                }
                if (textureShader.FunctionData.HasEntry("color_offset"))
                {
                    var val = textureShader.FunctionData.GetColor3F("color_offset");
                    using (var f3 = new StellarFloat3(val.R, val.G, val.B))
                    {
                        Handle.UpdateColorOffset(parameter, f3);
                    }
                }
            }
            else
            {
                if (textureShader.FunctionData.HasEntry("color_scale"))
                {
                    var val = textureShader.FunctionData.GetColor3F("color_scale");
                    var v = val.Average();
                    Handle.UpdateValueScale(parameter, v);
                }
                if (textureShader.FunctionData.HasEntry("color_offset"))
                {
                    var val = textureShader.FunctionData.GetColor3F("color_offset");
                    var v = val.Average();
                    Handle.UpdateValueOffset(parameter, v);
                }
            }
        }

        /// <summary>
        /// For non-vector maps that have a factor, half the raw factor is added to the offset: a
        /// factor of 0.8 and an offset of -0.2 give 0.2. The factor used here is the unhalved
        /// shader value, not the result of AdjustScale. Vector maps, or shaders without a factor,
        /// return the offset unchanged.
        /// </summary>
        private float AdjustOffset(StellarVizShader textureShader, TextureData textureData, float offsetFactor)
        {
            if (!textureData.IsVectorMap && textureShader.FunctionData.HasEntry("factor"))
            {
                float val = textureShader.FunctionData.GetFloat("factor");
                offsetFactor = (0.5f * val) + offsetFactor;
            }

            return offsetFactor;
        }

        /// <summary>
        /// Halves the scale for non-vector maps (0.8 becomes 0.4) and returns it unchanged for
        /// vector maps.
        /// </summary>
        private float AdjustScale(TextureData textureData, float scaleFactor)
        {
            if (!textureData.IsVectorMap)
            {
                scaleFactor = scaleFactor * 0.5f;
            }
            return scaleFactor;
        }

        /// <summary>
        /// Has no effect when the channel has no texture lookup shader.
        /// </summary>
        private void SetWrapMode(ISampler sampler, TextureChannel channel, TextureData textureData)
        {
            StellarVizShader textureLookupShader = FindTextureLookupShader(channel, textureData);
            if (textureLookupShader == null)
                return;

            SetWrapMode(sampler, textureLookupShader);
        }

        /// <summary>
        /// Has no effect when no lookup shader is found for the named parameter.
        /// </summary>
        private void SetWrapMode(ISampler sampler, string parameter)
        {
            StellarVizShader textureLookupShader = FindTextureLookupShader(parameter);
            if (textureLookupShader == null)
                return;

            SetWrapMode(sampler, textureLookupShader);
        }

        /// <summary>
        /// Converts the shader's wrap codes to the sampler's numbering, which is different: 0 stays
        /// 0, 2 becomes 3, and 3 becomes 1. Code 1, or a missing entry, leaves the default of 2.
        /// Any other code throws. Each axis is handled on its own, and both are set in one call at
        /// the end.
        /// </summary>
        private void SetWrapMode(ISampler sampler, StellarVizShader textureShader)
        {
            int wrapu = 2; // clamp
            int wrapv = 2; // clamp
            if (textureShader.FunctionData.HasEntry("wrap_u"))
            {
                var wrap_u = textureShader.FunctionData.GetInt("wrap_u");
                if (wrap_u != 1)// black
                {
                    switch (wrap_u)
                    {
                        case 0:
                            wrapu = 0; // periodic
                            break;
                        case 2:
                            wrapu = 3; // mirrored
                            break;
                        case 3:
                            wrapu = 1; // constant
                            break;
                        default:
                            throw new Exception("Invalid wrap mode");
                    }
                }
            }
            if (textureShader.FunctionData.HasEntry("wrap_v"))
            {
                var wrap_v = textureShader.FunctionData.GetInt("wrap_v");
                if (wrap_v != 1)// black
                {
                    switch (wrap_v)
                    {
                        case 0:
                            wrapv = 0; // periodic
                            break;
                        case 2:
                            wrapv = 3; // mirrored
                            break;
                        case 3:
                            wrapv = 1; // constant
                            break;
                        default:
                            throw new Exception("Invalid wrap mode");
                    }
                }
            }
            sampler.SetWrapUV(wrapu, wrapv);
        }

        protected override void UpdateTextureMapping(TextureChannel channel, TextureData textureData)
        {
            // For a decal, the cutout and diffuse channels keep their current mapping and no UV
            // matrix is pushed.
            if (IsDecalMaterial)
            {
                if (channel == TextureChannel.TransparencyMap || channel == TextureChannel.DiffuseMap)
                    return; // We skip cutout and diffuse on decal material
            }

            var operations = (TextureOperations)textureData.Operations;

            // The UV matrix is transposed before it is passed on; the blend flag is false because
            // this is the material's own texture.
            UpdateTextureUVMatrix(channel, operations.UvMatrix.Transpose(), false, textureData);
        }

        protected override void UpdateBlendTextureMapping(TextureChannel channel, TextureData textureData)
        {
            // Blend-channel transforms for this class go through TransformBlendChannel instead;
            // calling this method throws.
            throw new NotImplementedException();
        }

        protected override void UpdateTextureMapping(string parameter, TextureData textureData)
        {
            var operations = (TextureOperations)textureData.Operations;

            UpdateTextureUVMatrix(parameter, operations.UvMatrix.Transpose(), false, textureData);
        }

        protected override void UpdateBlendTextureMapping(string parameter, TextureData textureData)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A channel covered by the hooked material belongs to the blend path, so the two checks
        /// exclude each other for the same channel.
        /// </summary>
        protected override bool ChannelIsValid(TextureChannel channel)
        {
            // We don't use the material map if we have a shader in the graph for that channel...
            return !ContainsHookedMaterialTexture(channel) && ContainsTexture(channel);
        }

        /// <summary>
        /// True exactly when the hooked material provides the channel, which is the case
        /// ChannelIsValid rejects.
        /// </summary>
        protected override bool BlendChannelIsValid(TextureChannel channel)
        {
            return ContainsHookedMaterialTexture(channel);
        }

        protected override bool ChannelIsValid(string parameter)
        {
            // We don't use the material map if we have a shader in the graph for that channel...
            return !ContainsHookedMaterialTexture(parameter) && ContainsTexture(parameter);
        }

        /// <summary>
        /// The parameter-name form of the blend test, the opposite of ChannelIsValid(string) when a
        /// hooked texture exists.
        /// </summary>
        protected override bool BlendChannelIsValid(string parameter)
        {
            return ContainsHookedMaterialTexture(parameter);
        }

        /// <summary>
        /// Picks the engine parameter for a channel and pushes the UV basis to it. Only the bump
        /// channel also builds a scale vector; the other channels pass a null scale.
        /// </summary>
        protected override void TransformChannel(TextureChannel channel, StellarFloat3 uvX, StellarFloat3 uvY, StellarFloat3 uvZ, TextureData textureData = null)
        {
            string parameter;
            StellarFloat3 scale = null;
            switch (channel)
            {
                case TextureChannel.BumpMap:
                    if (textureData == null)
                    {
                        // The hooked material's bump data is preferred over the material's own
                        // when none is passed in.
                        textureData = GetHookedMaterialTextureData(TextureChannel.BumpMap) ?? GetTextureData(TextureChannel.BumpMap);
                    }

                    var operations = (TextureOperations)textureData.Operations;

                    var textureShader = FindTextureLookupShader(TextureChannel.BumpMap, textureData);
                    if (textureData.IsDisplacement)
                    {
                        // The default displacement scale is the amplification divided by 10. A
                        // shader factor replaces it, and non-vector maps are then halved: an
                        // amplification of 5 gives 0.5, then 0.25, so the scale becomes (0, 0,
                        // 0.25).
                        var scaleFactor = new Color3F(operations.Amplification / 10.0f);
                        if (textureShader != null && textureShader.FunctionData.HasEntry("factor"))
                        {
                            var rawscaleFactor = textureShader.FunctionData.GetFloat("factor");
                            scaleFactor = new Color3F(rawscaleFactor);
                        }
                        scaleFactor = new Color3F(AdjustScale(textureData, scaleFactor.Average()));
                        parameter = DisplacementEntry;

                        if (textureData.IsVectorMap)
                        {
                            scale = StellarVizScene.StellarScene.CreateFloat3(scaleFactor.R, scaleFactor.G, scaleFactor.B);
                        }
                        else
                        {
                            scale = StellarVizScene.StellarScene.CreateFloat3(0, 0, scaleFactor.B);
                        }
                    }
                    else if (!textureData.IsDisplacement && !textureData.IsHeightMap)
                    {
                        // A negative amplification flips both tangent axes, and its absolute value
                        // becomes the factor: -2 gives the scale (-2, -2, 1). Shader entries
                        // override the factor and each flip separately.
                        bool flipu = operations.Amplification < 0;
                        bool flipv = operations.Amplification < 0;
                        float factor = Math.Abs(operations.Amplification);
                        
                        if (textureShader != null)
                        {
                            if (textureShader.FunctionData.HasEntry("factor"))
                            {
                                factor = textureShader.FunctionData.GetFloat("factor");
                            }
                            if (textureShader.FunctionData.HasEntry("flip_tangent_u"))
                            {
                                flipu = textureShader.FunctionData.GetBool("flip_tangent_u");
                            }
                            if (textureShader.FunctionData.HasEntry("flip_tangent_v"))
                            {
                                flipv = textureShader.FunctionData.GetBool("flip_tangent_v");
                            }
                        }

                        parameter = NormalEntry;
                        scale = StellarVizScene.StellarScene.CreateFloat3(flipu ? -factor : factor, flipv ? -factor : factor, 1f);
                    }
                    else
                    {
                        // Height maps put the negated factor in the third component and 1 in the
                        // other two: an amplification of 3 gives (1, 1, -3). The sign of the
                        // amplification is not used for flips here.
                        float factor = operations.Amplification;

                        if (textureShader != null)
                        {
                            if (textureShader.FunctionData.HasEntry("factor"))
                            {
                                factor = textureShader.FunctionData.GetFloat("factor");
                            }
                        }

                        parameter = NormalEntry;
                        scale = StellarVizScene.StellarScene.CreateFloat3(1, 1, -factor);
                    }
                    break;
                case TextureChannel.TransparencyMap:
                    parameter = CutoutEntry;
                    break;
                case TextureChannel.DiffuseMap:
                    parameter = !string.IsNullOrEmpty(DiffuseEntry) ? DiffuseEntry : "albedo"; // This is necessary because we call this for the decalMaterial !!!
                    break;
                case TextureChannel.SpecularMap:
                    parameter = "specularTint";
                    break;
                case TextureChannel.Roughness:
                    parameter = "roughness";
                    break;
                case TextureChannel.Metalness:
                    parameter = "metallic";
                    break;
                default:
                    throw new NotImplementedException("Implement it");
            }

            // The scale is null for every channel except the bump map.
            Handle.UpdateTextureUVMatrix(parameter, uvX, uvY, uvZ, scale);
        }

        protected override void TransformBlendChannel(TextureChannel channel, StellarFloat3 uvX, StellarFloat3 uvY, StellarFloat3 uvZ, TextureData textureData = null)
        {
            // Blend channels use the same parameter mapping and scale as the material's own
            // channels.
            TransformChannel(channel, uvX, uvY, uvZ, textureData);
        }

        /// <summary>
        /// The parameter-name version has no height-map case. Displacement gets the
        /// amplification-based scale; the normal and coating normal get the flip-and-factor scale
        /// from the amplification sign and the shader entries. Every other parameter gets a null
        /// scale.
        /// </summary>
        protected override void TransformChannel(string parameter, StellarFloat3 uvX, StellarFloat3 uvY, StellarFloat3 uvZ, TextureData textureData = null)
        {
            StellarFloat3 scale = null;

            if (parameter == DisplacementEntry)
            {
                if (textureData == null)
                {
                    // The hooked material's texture data is preferred, as in the channel version.
                    textureData = GetHookedMaterialTextureData(parameter) ?? GetTextureData(parameter);
                }

                var operations = (TextureOperations)textureData.Operations;

                var textureShader = FindTextureLookupShader(parameter);
                {
                    // Same derivation as the channel version: the amplification divided by 10,
                    // replaced by any shader factor, then halved for non-vector maps.
                    var scaleFactor = new Color3F(operations.Amplification / 10.0f);
                    if (textureShader != null && textureShader.FunctionData.HasEntry("factor"))
                    {
                        var rawscaleFactor = textureShader.FunctionData.GetFloat("factor");
                        scaleFactor = new Color3F(rawscaleFactor);
                    }
                    scaleFactor = new Color3F(AdjustScale(textureData, scaleFactor.Average()));

                    if (textureData.IsVectorMap)
                    {
                        scale = StellarVizScene.StellarScene.CreateFloat3(scaleFactor.R, scaleFactor.G, scaleFactor.B);
                    }
                    else
                    {
                        scale = StellarVizScene.StellarScene.CreateFloat3(0, 0, scaleFactor.B);
                    }
                }
            }
            else if (parameter == NormalEntry || parameter == "clearcoatNormal")
            {
                if (textureData == null)
                {
                    textureData = GetHookedMaterialTextureData(parameter) ?? GetTextureData(parameter);
                }

                var operations = (TextureOperations)textureData.Operations;

                var textureShader = FindTextureLookupShader(parameter);
                {
                    // A negative amplification flips both axes unless the shader sets
                    // flip_tangent_u or flip_tangent_v; the third component is fixed at 1.
                    bool flipu = operations.Amplification < 0;
                    bool flipv = operations.Amplification < 0;
                    float factor = Math.Abs(operations.Amplification);

                    if (textureShader != null)
                    {
                        if (textureShader.FunctionData.HasEntry("factor"))
                        {
                            factor = textureShader.FunctionData.GetFloat("factor");
                        }
                        if (textureShader.FunctionData.HasEntry("flip_tangent_u"))
                        {
                            flipu = textureShader.FunctionData.GetBool("flip_tangent_u");
                        }
                        if (textureShader.FunctionData.HasEntry("flip_tangent_v"))
                        {
                            flipv = textureShader.FunctionData.GetBool("flip_tangent_v");
                        }
                    }
                    scale = StellarVizScene.StellarScene.CreateFloat3(flipu ? -factor : factor, flipv ? -factor : factor, 1f);
                }
            }
            
            Handle.UpdateTextureUVMatrix(parameter, uvX, uvY, uvZ, scale);
        }
        
        protected override void TransformBlendChannel(string parameter, StellarFloat3 uvX, StellarFloat3 uvY, StellarFloat3 uvZ, TextureData textureData = null)
        {
            // Uses the same name-based mapping as the material's own textures.
            TransformChannel(parameter, uvX, uvY, uvZ, textureData);
        }
    }
}
