/*
 * Maps a legacy generic material's fixed colour and scalar fields onto the uber node. It sets
 * diffuse, reflection and backscatter, adds refraction only when the transmission colour has
 * weight, and finishes with double-sided emission. Colours pass through InvGamma, and most lobe
 * weights come from a colour's largest channel.
 */
using LANLETRA.ProRender.Adapter.Viz;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;
using System;
using System.Collections.Generic;

namespace LANLETRA.ProRender.Adapter.Materials
{
    /// <summary>
    /// The ProRender material for generic legacy material.
    /// </summary>
    internal class RprGenericMaterial : RprLegacyMaterial<GenericMaterial>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RprGenericMaterial"/> class.
        /// </summary>
        public RprGenericMaterial(RprContext context, RprTransactionState transactionState) :
            base(context, transactionState)
        {
        }

        /// <summary>
        /// Updates the RPR representation of this object from the visualization context.
        /// </summary>
        /// <param name="vizMaterial">The visualization material.</param>
        /// <param name="textures">The resolved textures.</param>
        protected override void Update(GenericMaterial vizMaterial, IDictionary<string, TextureData> textures)
        {
            var diffuse = vizMaterial.DiffuseColor.InvGamma();
            var reflectivity = vizMaterial.ReflectionColor.InvGamma();
            var transmission = vizMaterial.DiffuseTransmission.InvGamma();

            // The weight is the largest channel, so a diffuse of (0.2, 0.5, 0.1) gives 0.5.
            Uber.SetDiffuseWeight(diffuse.Max());
            Uber.SetDiffuseColor(GetColor(textures, TextureChannel.Diffuse, diffuse, 2.2f));

            if (TransactionState.UberSupport.DiffuseRoughness)
            {
                // A fixed value of √0.5 ≈ 0.7071, independent of the material.
                float roughness = (float)Math.Sqrt(0.5);

                Uber.SetDiffuseRoughness(roughness);
            }

            // The strongest channel is scaled by 0.98, so a reflectivity of 1 gives 0.98;
            // refraction uses the same scaling.
            Uber.SetReflectionWeight(reflectivity.Max() * 0.98f);
            Uber.SetReflectionColor(GetColor(textures, TextureChannel.Reflection, reflectivity, 2.2f));
            Uber.SetReflectionIor(vizMaterial.IndexOfRefraction);
            Uber.SetReflectionRoughness(GetReflectionRoughness(vizMaterial.Roughness, textures));

            Uber.SetBackscatterWeight(transmission.Max());
            Uber.SetBackscatterColor(transmission);

            if (GetColorWeight(vizMaterial.Transmission) > 0)
            {
                var t = vizMaterial.Transmission.InvGamma();

                Uber.SetRefractionWeight(t.Max() * 0.98f);
                Uber.SetRefractionColor(t);
                // A single-sided material is treated as a thin surface. Only two-sided materials
                // get a refraction IOR and volume absorption.
                Uber.SetRefractionThinSurface(((UserMaterial)vizMaterial).TwoSidedRendering ? (uint)0 : (uint)1);

                if (((UserMaterial)vizMaterial).TwoSidedRendering)
                {
                    Uber.SetRefractionIor(vizMaterial.IndexOfRefraction);
                    Uber.SetRefractionAbsorptionColor(RprMaterial.ClampColorSat(t));

                    // ColorDensity serves as the absorption distance, raised to at least
                    // MinAbsorptionDistance.
                    Uber.SetRefractionAbsorptionDistance(Math.Max(vizMaterial.ColorDensity, MinAbsorptionDistance));
                }

                if (TransactionState.UberSupport.RefractionCaustics)
                {
                    Uber.SetRefractionCaustics(1u);
                }

                Uber.SetRefractionRoughness(GetRefractionRoughness(vizMaterial.Roughness));
            }

            {
                // Alpha is dropped after InvGamma; GetColorWeight of the RGB sets the weight, and
                // the emission is double-sided.
                Color4F emissiveColor = vizMaterial.EmissiveColor;
                emissiveColor = emissiveColor.InvGamma();

                var emissiveColor3F = emissiveColor.ToColor3F();

                Uber.SetEmissionWeight(GetColorWeight(emissiveColor3F));
                Uber.SetEmissionColor(emissiveColor3F);
                Uber.SetEmissionMode(UberMaterialEmissionMode.DOUBLESIDED);
            }
        }
    }
}
