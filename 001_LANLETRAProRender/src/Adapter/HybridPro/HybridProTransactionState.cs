/*
 * Transaction state for HybridPro contexts. It reports latitude-longitude 360 cameras, camera
 * exposure, displacement, subdivision, the finite environment sphere, null environment images,
 * motion blur and contour rendering as unsupported. It also clears a set of material nodes and
 * uber-material features in the inherited MaterialNodesSupport and UberSupport tables.
 */
using LANLETRA.ProRender.RadeonProRender;

namespace LANLETRA.ProRender.Adapter.HybridPro
{
    internal class HybridProTransactionState : RprTransactionState
    {
        protected override bool SupportsLatitudeLongitude360 => false;

        protected override bool SupportsCameraExposure => false;

        protected override bool SupportsDisplacementMaterial { get; }

        protected override bool SupportsSubdivision => false;

        protected override bool SupportsFiniteEnvSphere => false;

        protected override bool SupportsSettingNullToEnvironmentLight => false;

        protected override bool SupportsMotionBlur => false;

        public override bool SupportsContourRendering => false;

        public HybridProTransactionState(RprContext context, bool thumbnailRendering, bool supportHardwareRayTracing) : base(context, thumbnailRendering)
        {
            // A get-only auto property can be assigned only in a constructor; here it ends false
            // like the other flags.
            SupportsDisplacementMaterial = false;
            // disable non supported nodes
            MaterialNodesSupport.BumpMap = false;
            MaterialNodesSupport.RoundedCorner = false;
            MaterialNodesSupport.ToonClosure = false;
            MaterialNodesSupport.BufferSampler = false;
            MaterialNodesSupport.Blend = false;
            // disable non supported uber features
            UberSupport.CoatingTransmissionColorAndThickness = false;
            UberSupport.DiffuseRoughness = false;
            UberSupport.SSS = false;
            UberSupport.Sheen = false;
            UberSupport.RefractionCaustics = false;
            UberSupport.RefractionNormal = false;
        }
    }
}
