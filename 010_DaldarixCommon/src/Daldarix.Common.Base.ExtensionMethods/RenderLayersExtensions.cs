using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.Common.Base.ExtensionMethods
{
    public static class RenderLayersExtensions
    {
        /// <summary>
        /// The single layers set in the value, lowest first, each once although it has several names.
        /// </summary>
        public static IEnumerable<RenderLayers> GetFlags(this RenderLayers layers)
        {
            return Enum.GetValues(typeof(RenderLayers)).Cast<RenderLayers>()
                .Where(layer => layer != RenderLayers.None && (layers & layer) == layer)
                .Distinct()
                .OrderBy(layer => (int)layer);
        }
    }
}
