/*
 * Holds optional offset, factor, color scale and color offset for a texture lookup; each stays
 * null when unset.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Adapter.Viz
{
    class VizTextureLookup
    {
        public float? Offset { get; set; }

        public float? Factor { get; set; }

        public Color3F? ColorScale { get; set; }

        public Color3F? ColorOffset { get; set; }
    }
}
