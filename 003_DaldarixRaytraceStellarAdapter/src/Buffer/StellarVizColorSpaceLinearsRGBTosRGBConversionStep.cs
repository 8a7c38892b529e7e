
/*
 * Adds the graph's linear-sRGB to sRGB conversion over a single input; with no settings of its
 * own, the step depends only on that input.
 */
namespace Daldarix.Raytrace.Stellar.Adapter.Buffer
{
    public class StellarVizColorSpaceLinearsRGBTosRGBConversionStep : StellarVizStep {
        public override bool Equals(object other)
        {
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Reads only Inputs[0], so at least one input must be present before this runs.
        /// </summary>
        protected override StellarStep CreateStep(StellarRenderGraph graph)
        {
            return graph.ColorSpaceLinearsRGBTosRGBConversionStep(Inputs[0].Step);
        }

        protected override StellarStepType GetStepType()
        {
            return StellarStepType.ColorSpacesRGBConversionStep;
        }
    }
}
