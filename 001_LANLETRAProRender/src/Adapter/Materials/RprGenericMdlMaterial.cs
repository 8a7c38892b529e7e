using LANLETRA.ProRender.Adapter.Viz;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;
using System.Collections.Generic;

namespace LANLETRA.ProRender.Adapter.Materials
{
    /// <summary>
    /// The ProRender material for generic legacy material.
    /// </summary>
    internal class RprGenericMdlMaterial : RprLegacyMaterial<GenericMdlMaterial>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RprGenericMdlMaterial"/> class.
        /// </summary>
        public RprGenericMdlMaterial(RprContext context, RprTransactionState transactionState) :
            base(context, transactionState)
        {
        }

        /// <summary>
        /// Updates the RPR representation of this object from the visualization context.
        /// </summary>
        /// <param name="vizMaterial">The visualization material.</param>
        /// <param name="textures">The resolved textures.</param>
        protected override void Update(GenericMdlMaterial vizMaterial, IDictionary<string, TextureData> textures)
        {
        }
    }
}
