
/*
 * Adds the graph's sRGB to linear-sRGB conversion over one input, with no parameters to set or
 * update after creation.
 */
namespace Daldarix.Raytrace.Stellar.Adapter.Buffer
{
    public class StellarVizColorSpacesRGBtoLinearsRGBConversionStep : StellarVizStep {

        public StellarVizColorSpacesRGBtoLinearsRGBConversionStep() { }

        public override bool Equals(object other)
        {
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Only Inputs[0] is read, so at least one input must exist when the step is created.
        /// </summary>
        protected override StellarStep CreateStep(StellarRenderGraph graph)
        {
            return graph.ColorSpacesRGBToLinearsRGBConversionStep(Inputs[0].Step);
        }

        protected override StellarStepType GetStepType()
        {
            return StellarStepType.ColorSpacesRGBConversionStep;
        }
    }
}
