using LANLETRA.ProRender.Common;

namespace LANLETRA.ProRender.Adapter
{
    /// <summary>
    /// Describes the E_RPR_NODE_UBER supports. On Northstar 1.33.30 some of the uber inputs are not
    /// supported so we need to detect the supported ones and set them only if supported.
    /// </summary>
    class RprUberSupport
    {
        /// <summary>
        /// Each flag marks one uber input as usable; an input whose flag is false is left unset.
        /// </summary>
        public bool DiffuseRoughness { get; set; }

        public bool SSS { get; set; }

        public bool Sheen { get; set; }

        public bool RefractionNormal { get; set; }

        public bool RefractionCaustics { get; set; }

        public bool CoatingTransmissionColorAndThickness { get; set; }
    }

    /// <summary>
    /// Capability flags for optional material nodes; callers such as GetRoundCornerRadius consult
    /// them before using the matching node.
    /// </summary>
    class RprMaterialNodesSupport
    {
        public bool BumpMap { get; set; }

        public bool RoundedCorner { get; set; }

        public bool ToonClosure { get; set; }

        public bool BufferSampler { get; set; }

        public bool Blend { get; set; }
    }
}
