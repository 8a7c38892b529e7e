/*
 * Maps a metallic paint material onto the uber node as a white clear coat over a metallic
 * reflection layer and a diffuse base. The clear coat color multiplies both the metal color and
 * the base color. Whether flakes are enabled changes how strongly the reflection is weighted and
 * whether the base color is darkened.
 */
using System;
using System.Collections.Generic;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Adapter.Materials
{
    /// <summary>
    /// A class representing metallic paint material legacy material
    /// </summary>
    internal class RprMetallicPaintMaterial : RprLegacyMaterial<MetallicPaintMaterial>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RprMetallicPaintMaterial"/> class.
        /// </summary>
        /// <param name="context"> The rpr context. </param>
        /// <param name="transactionState"> The rpr transaction state. </param>
        public RprMetallicPaintMaterial(RprContext context, RprTransactionState transactionState) : base(context, transactionState)
        {
        }

        /// <inheritdoc />
        protected override void Update(MetallicPaintMaterial vizMaterial, IDictionary<string, TextureData> textures)
        {
            float roughness = GetRoughness(vizMaterial.MetalRoughness * 2f);
            
            bool flakesEnabled = vizMaterial.EnableFlakes;
            Color3F clearCoatColor = vizMaterial.ClearCoatColor.InvGamma();

            Color3F clearCoatCalculated = Color3F.White;
            
            Uber.SetCoatingWeight( vizMaterial.ClearCoat * 2f );
            Uber.SetCoatingColor( clearCoatCalculated ); // Clear coat fresnel edge will be this color.
            Uber.SetCoatingIor( 2f );
            
            // Extra coat roughness grows with the metal roughness and reaches its full value of 1
            // once roughness reaches 0.75. For example, roughness 0.375 gives a denom of 0.5,
            // which adds 0.5^8, about 0.004.
            float denom = Math.Min(1.0f, roughness / 0.75f);
            float coatRoughness = vizMaterial.ClearcoatRoughness * 2.5f + (float)Math.Pow(denom, 8);

            Uber.SetCoatingRoughness( coatRoughness );
            
            // With flakes, a coverage of 0.5 gives a weight of 1.5; without flakes, the same
            // coverage gives 0.75.
            float reflectionWeight = vizMaterial.EnableFlakes ? vizMaterial.MetalCoverage * 3f : vizMaterial.MetalCoverage * 1.5f;
            Uber.SetReflectionWeight(reflectionWeight);
            Uber.SetReflectionColor(Uber.ChildrenNodes.Mul(vizMaterial.MetalColor.InvGamma(), clearCoatColor));
            Uber.SetReflectionIor(3f);
            Uber.SetReflectionRoughness( GetReflectionRoughness(roughness, textures) );

            RprValue colorTexture = GetColor(textures, TextureChannel.Diffuse, vizMaterial.BaseColor.InvGamma(), 2.2f);

            if ( !flakesEnabled)
            {
                // Without flakes, the base color is darkened by the metal share. A coverage of 0.5
                // gives weight 0.75 and limit 0.75/1.5/0.75, about 0.667, so the base keeps about
                // a third of its color. At a coverage of 0.75 or more the base turns black.
                float limit = Math.Min(1f, reflectionWeight / 1.5f / 0.75f);
                
                colorTexture = Uber.ChildrenNodes.Mul(colorTexture, (1f - limit ));
            }

            Uber.SetDiffuseWeight(1f);
            Uber.SetDiffuseColor(Uber.ChildrenNodes.Mul(colorTexture, clearCoatColor));
        }
    }
}
