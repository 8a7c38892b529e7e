/*
 * Maps a paint material onto three layers: a fully weighted diffuse layer, a fully weighted
 * reflection layer and a white clear coat. Each color comes from the matching texture channel or
 * from the gamma-adjusted material color.
 */
using System.Collections.Generic;
using Daldarix.Common.Base;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Adapter.Materials
{
    /// <summary>
    /// A class representing paint materials legacy material
    /// </summary>
    internal class RprPaintMaterial : RprLegacyMaterial<PaintMaterial>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RprPaintMaterial"/> class.
        /// </summary>
        /// <param name="context"> The rpr context. </param>
        /// <param name="transactionState"> The rpr transaction state. </param>
        public RprPaintMaterial(RprContext context, RprTransactionState transactionState) : base(context, transactionState)
        {
        }

        /// <inheritdoc />
        protected override void Update(
            PaintMaterial vizMaterial,
            IDictionary<string, TextureData> textures)
        {
            this.Uber.SetDiffuseWeight(1f);
            this.Uber.SetDiffuseColor(
                GetColor(
                    textures,
                    TextureChannel.Diffuse,
                    vizMaterial.DiffuseColor.InvGamma(),
                    2.2f));

            // The doubled roughness is computed once and shared by the reflection layer and the
            // coat, so the two change together.
            float roughness = GetRoughness(vizMaterial.Roughness * 2f);
            this.Uber.SetReflectionWeight(1f);
            this.Uber.SetReflectionColor(
                GetColor(
                    textures,
                    TextureChannel.Reflection,
                    vizMaterial.ReflectionColor.InvGamma(),
                    2.2f));
            this.Uber.SetReflectionIor(vizMaterial.IndexOfRefraction);
            this.Uber.SetReflectionRoughness(GetReflectionRoughness(roughness, textures));

            // The clear coat amount is used directly as the coat weight.
            this.Uber.SetCoatingWeight(vizMaterial.ClearCoat);
            this.Uber.SetCoatingColor(Color3F.White);
            // The coat gets the plain value from GetRoughness, without passing it through
            // GetReflectionRoughness and its textures.
            this.Uber.SetCoatingRoughness(roughness);
        }
    }
}
