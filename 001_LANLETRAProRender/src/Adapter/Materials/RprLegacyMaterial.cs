/*
 * Shared update path for the legacy materials. Every uber component is reset first, then the
 * subclass writes its own inputs through the abstract Update, and then cutout opacity, the normal
 * map and displacement are layered on top. Because the reset comes first, a subclass only needs to
 * set the inputs it uses; all other inputs keep the cleared defaults.
 */
using System.Collections.Generic;
using LANLETRA.ProRender.Adapter.Viz;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Adapter.Materials
{
    /// <summary>
    /// A class representing legacy materials (Matte, Paint, Metal, MetallicPaint, Pbr)
    /// </summary>
    internal abstract class RprLegacyMaterial<TVizUserMaterial> : RprMaterial<TVizUserMaterial>
        where TVizUserMaterial : UserMaterial
    {
        /// <summary>
        /// Implemented by each subclass to write its material-specific inputs into Uber. It runs
        /// after the components have been cleared.
        /// </summary>
        protected abstract void Update(
            TVizUserMaterial vizUserMaterial,
            IDictionary<string, TextureData> textures);

        /// <summary>
        /// Initializes a new instance of the <see cref="RprLegacyMaterial{TVizUserMaterial}"/> class.
        /// </summary>
        /// <param name="context"> The rpr context. </param>
        /// <param name="transactionState"> The transaction state. </param>
        public RprLegacyMaterial(RprContext context, RprTransactionState transactionState) : base(context, transactionState)
        {
        }

        /// <inheritdoc />
        protected override void Update(
            VizMaterial vizMaterial,
            TVizUserMaterial vizUserMaterial,
            IDictionary<string, TextureData> textures)
        {
            // Must run before the subclass update, or inputs written by an earlier update would
            // carry over.
            ClearComponents();
            
            Update(vizUserMaterial, textures);

            RprValue alpha = GetAlpha(vizMaterial.CutoutOpacity, textures);

            // Transparency is built as a child node that computes 1 minus alpha, so it can follow
            // an alpha texture. For example, an alpha of 0.25 gives a transparency of 0.75.
            Uber.SetTransparency(Uber.ChildrenNodes.Sub(1.0f, alpha));

            if (TryGetNormal(
                textures,
                TextureChannel.Normal.ToString(),
                vizMaterial.GetRoundCornerRadius(this.TransactionState.MaterialNodesSupport),
                out var normal))
            {
                SetNormal(normal);
            }

            // The result of the lookup is ignored and the out value is stored either way, so a
            // failed lookup replaces any earlier displacement with whatever the call outputs.
            TryGetDisplacement(textures, TextureChannel.Normal.ToString(), out var displacement);
            this.Displacement = displacement;
        }
    }
}
