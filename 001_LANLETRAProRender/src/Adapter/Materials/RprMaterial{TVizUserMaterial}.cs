/*
 * Turns the untyped material update into a typed one: the public override casts the viz material's
 * user material to the subclass's type and passes it, with the textures, to the abstract overload.
 */
using LANLETRA.ProRender.Adapter.Viz;
using LANLETRA.ProRender.RadeonProRender;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using System.Collections.Generic;

namespace LANLETRA.ProRender.Adapter.Materials
{
    internal abstract class RprMaterial<TVizUserMaterial> : RprMaterialBasedOnUber where TVizUserMaterial : UserMaterial
    {
        protected RprMaterial(RprContext context, RprTransactionState transactionState) : base(context, transactionState)
        {
        }

        protected abstract void Update(VizMaterial vizMaterial, TVizUserMaterial userMaterial, IDictionary<string, TextureData> textures);

        public override void Update(VizMaterial vizMaterial, IDictionary<string, TextureData> textures)
        {
            // The explicit cast throws if the user material is not a TVizUserMaterial, so each
            // subclass may only receive matching materials.
            var userMaterial = (TVizUserMaterial)vizMaterial.Object.UserMaterial;

            Update(vizMaterial, userMaterial, textures);
        }
    }
}
