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
    /// The ProRender material for Generic AXF legacy material.
    /// </summary>
    internal class RprGenericAxfMaterial : RprLegacyMaterial<GenericAxfMaterial>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RprGenericAxfMaterial"/> class.
        /// </summary>
        public RprGenericAxfMaterial(RprContext context, RprTransactionState transactionState) :
            base(context, transactionState)
        {
        }

        /// <summary>
        /// Updates the RPR representation of this object from the visualization context.
        /// </summary>
        /// <param name="vizMaterial">The visualization material.</param>
        /// <param name="textures">The resolved textures.</param>
        protected override void Update(GenericAxfMaterial vizMaterial, IDictionary<string, TextureData> textures)
        {
        }
    }
}
