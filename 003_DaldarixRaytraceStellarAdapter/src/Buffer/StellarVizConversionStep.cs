
/*
 * Wraps a graph conversion step on one input, with the conversion mode fixed when the node is
 * constructed.
 */
namespace Daldarix.Raytrace.Stellar.Adapter.Buffer
{
    public class StellarVizConversionStep : StellarVizStep {
        /// <summary>
        /// Readonly and without a setter, so a different mode needs a new node rather than an
        /// update to an already-created step.
        /// </summary>
        private readonly StellarConversionMode _mode;

        public StellarVizConversionStep(StellarConversionMode mode)
        {
            _mode = mode;
        }

        public override bool Equals(object other)
        {
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        protected override StellarStep CreateStep(StellarRenderGraph graph)
        {
            return graph.ConversionStep(Inputs[0].Step, _mode);
        }

        protected override StellarStepType GetStepType()
        {
            return StellarStepType.ConversionStep;
        }
    }
}
