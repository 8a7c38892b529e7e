/*
 * Translates a PBR material into uber inputs and supports both the metal/roughness and the
 * specular/glossiness workflows. Diffuse weight is reduced by the transparency amount. Refraction
 * and clear coat are only configured when their amounts are positive, and emission only when the
 * emissive color has weight. Anything not set here keeps the cleared defaults from the base
 * update.
 */
using System;
using System.Collections.Generic;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.Adapter.Materials
{
    /// <summary>
    /// A class representing pbr materials legacy material
    /// </summary>
    internal class RprPbrMaterial : RprLegacyMaterial<PbrMaterial>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RprPbrMaterial"/> class.
        /// </summary>
        /// <param name="context"> The rpr context. </param>
        /// <param name="transactionState"> The rpr transaction state. </param>
        public RprPbrMaterial(RprContext context, RprTransactionState transactionState) : base(context, transactionState)
        {
        }

        /// <inheritdoc />
        protected override void Update(
            PbrMaterial vizMaterial,
            IDictionary<string, TextureData> textures)
        {
            RprValue diffuse = GetColor(textures, TextureChannel.Diffuse, vizMaterial.DiffuseColor.InvGamma(), 2.2f);
            
            // For example, a transparency of 0.3 leaves a diffuse weight of 0.7.
            Uber.SetDiffuseWeight(1f - vizMaterial.PbrTransparency);
            Uber.SetDiffuseColor(diffuse);

            if (this.TransactionState.UberSupport.DiffuseRoughness)
            {
                // Fixed diffuse roughness of sqrt(0.5), about 0.707, set only when the input is
                // supported.
                Uber.SetDiffuseRoughness((float)Math.Sqrt(0.5f));
            }

            Uber.SetReflectionWeight(1f);

            float roughness;
            if (vizMaterial.Workflow == BasePbrMaterial.WorkflowEnum.MetalRough)
            {
                roughness = vizMaterial.PbrRoughness;
                Uber.SetReflectionColor(GetColor(textures, TextureChannel.Reflection, Color3F.White, 2.2f));
                
                // With any positive metallic value, the diffuse color, including its texture,
                // replaces the reflection color set just above, and reflection switches to
                // metalness mode.
                if (vizMaterial.PbrMetallic > 0f)
                {
                    Uber.SetReflectionColor(diffuse);
                    Uber.SetReflectionMode(UberMaterialMode.METALNESS);
                    Uber.SetReflectionMetalness(vizMaterial.PbrMetallic);
                }
            }
            else
            {
                // Glossiness is inverted into roughness, so a glossiness of 0.8 gives a roughness
                // of 0.2.
                roughness = 1f - vizMaterial.PbrGlossiness;
                Uber.SetReflectionColor(GetColor(textures, TextureChannel.Reflection, vizMaterial.PbrSpecularColor.InvGamma(), 2.2f));
            }

            Uber.SetReflectionRoughness(GetReflectionRoughness(roughness, textures));
            Uber.SetReflectionIor(vizMaterial.PbrIor);

            if (vizMaterial.PbrTransparency > 0f)
            {
                Color3F refractionColor = vizMaterial.TransparencyColor.InvGamma();
                // Refraction weight is 98% of the transmission, so a transmission of 1 gives 0.98.
                Uber.SetRefractionWeight(vizMaterial.Transmission * 0.98f);
                Uber.SetRefractionColor(refractionColor);
                
                if (this.TransactionState.UberSupport.RefractionCaustics)
                {
                    Uber.SetRefractionCaustics(1u);
                }
                
                // Thin surface is turned on when two-sided rendering is off. Refraction IOR and
                // absorption are only set for two-sided materials; otherwise they keep the cleared
                // values of IOR 1.5 and white absorption.
                bool solidSurface = !vizMaterial.PbrTwoSidedRendering;
                Uber.SetRefractionThinSurface(solidSurface ? (uint) 1 : 0);
                
                if (!solidSurface)
                {
                    Uber.SetRefractionIor(vizMaterial.PbrIor);
                    Uber.SetRefractionAbsorptionColor(refractionColor);
                    // A density of 0 becomes 0.005 here.
                    Uber.SetRefractionAbsorptionDistance(Math.Max(vizMaterial.PbrColorDensity, MinAbsorptionDistance));
                }
            }

            if (vizMaterial.PbrClearcoatAmount > 0f)
            {
                Uber.SetCoatingWeight(vizMaterial.PbrClearcoatAmount);
                Uber.SetCoatingColor(Color3F.White);
                Uber.SetCoatingRoughness(vizMaterial.PbrClearcoatRoughness);
                Uber.SetCoatingIor(vizMaterial.PbrIor);
            }

            var emissive = vizMaterial.EmissiveColor;
            // Emission weight is clamped to the range 0 to 1, while the color is multiplied by the
            // unclamped intensity. For example, an intensity of 3 gives a weight of 1 and a color
            // three times brighter.
            if (GetColorWeight(emissive.ToColor3F()) > 0f)
            {
                Uber.SetEmissionWeight(MathHelpers.Clamp(vizMaterial.PbrIntensity, 0f, 1f));
                Uber.SetEmissionColor(Uber.ChildrenNodes.Mul(vizMaterial.EmissiveColor.InvGamma().ToColor3F(), vizMaterial.PbrIntensity));
            }
        }
    }
}
