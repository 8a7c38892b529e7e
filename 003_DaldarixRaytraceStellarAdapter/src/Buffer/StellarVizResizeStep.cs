
/*
 * Wraps a graph resize step on one input, with four integer edge values fixed at construction; no
 * setters exist, so a created step keeps those values.
 */
namespace Daldarix.Raytrace.Stellar.Adapter.Buffer
{
    public class StellarVizResizeStep : StellarVizStep {
        private readonly int _left;
        private readonly int _bottom;
        private readonly int _right;
        private readonly int _top;

        public StellarVizResizeStep(int left, int bottom, int right, int top)
        {
            _left = left;
            _bottom = bottom;
            _right = right;
            _top = top;
        }

        public override bool Equals(object other)
        {
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The edges are passed as top, left, right, bottom, not in the constructor's left, bottom,
        /// right, top order, so reordering either side changes which edge gets which value.
        /// </summary>
        protected override StellarStep CreateStep(StellarRenderGraph graph)
        {
            return graph.ResizeStep(Inputs[0].Step, _top, _left, _right, _bottom);
        }

        protected override StellarStepType GetStepType()
        {
            return StellarStepType.ResizeStep;
        }
    }
}
