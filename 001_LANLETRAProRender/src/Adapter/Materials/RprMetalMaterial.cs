using System.Collections.Generic;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Adapter.Materials
{
    /// <summary>
    /// A class representing metal materials legacy material
    /// </summary>
    internal class RprMetalMaterial : RprLegacyMaterial<MetalMaterial>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RprMetalMaterial"/> class.
        /// </summary>
        /// <param name="context"> The rpr context. </param>
        /// <param name="transactionState"> The rpr transaction state. </param>
        public RprMetalMaterial(RprContext context, RprTransactionState transactionState) : base(context, transactionState)
        {
        }

        /// <inheritdoc />
        protected override void Update(
            MetalMaterial vizMaterial,
            IDictionary<string, TextureData> textures)
        {
            // Diffuse stays enabled but black, so all visible colour comes from the reflection
            // layer.
            this.Uber.SetDiffuseWeight(1f);
            this.Uber.SetDiffuseColor(Color3F.Black);

            this.Uber.SetReflectionWeight(1f);
            this.Uber.SetReflectionColor(
                GetColor(
                    textures,
                    TextureChannel.Reflection,
                    vizMaterial.ReflectionColor.InvGamma(),
                    2.2f));
            this.Uber.SetReflectionIor(vizMaterial.IndexOfRefraction);
            this.Uber.SetReflectionRoughness(GetReflectionRoughness(GetRoughness(vizMaterial.Roughness * 2f), textures));
        }
    }
}
