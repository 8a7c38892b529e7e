using System.Collections.Generic;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Adapter.Materials
{
    /// <summary>
    /// A class representing matte materials legacy material
    /// </summary>
    internal class RprMatteMaterial : RprLegacyMaterial<MatteMaterial>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RprMatteMaterial"/> class.
        /// </summary>
        /// <param name="context"> The rpr context. </param>
        /// <param name="transactionState"> The rpr transaction state. </param>
        public RprMatteMaterial(RprContext context, RprTransactionState transactionState) : base(context, transactionState)
        {
        }

        /// <inheritdoc />
        protected override void Update(
            MatteMaterial vizMaterial,
            IDictionary<string, TextureData> textures)
        {
            // Colour is converted with inverse gamma and 2.2 is passed for the diffuse texture, so
            // the constant and a texture land in the same space.
            this.Uber.SetDiffuseWeight(1f);
            this.Uber.SetDiffuseColor(
                GetColor(
                    textures,
                    TextureChannel.Diffuse,
                    vizMaterial.DiffuseColor.InvGamma(),
                    2.2f));
        }
    }
}
