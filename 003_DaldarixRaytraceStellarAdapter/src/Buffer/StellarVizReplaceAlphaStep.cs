
/*
 * Builds a graph step that takes its color from one input and its alpha from another, with no
 * further settings.
 */
namespace Daldarix.Raytrace.Stellar.Adapter.Buffer
{
    public class StellarVizReplaceAlphaStep : StellarVizStep    {
        public StellarVizReplaceAlphaStep(StellarVizStep colorInput, StellarVizStep alphaInput): base(colorInput, alphaInput) { }

        public override bool Equals(object other)
        {
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        protected override StellarStepType GetStepType()
        {
            return StellarStepType.ReplaceAlpha;
        }

        /// <summary>
        /// Both inputs go to the graph in list order, first then second, so the order in which
        /// inputs are added decides which source supplies which part.
        /// </summary>
        protected override StellarStep CreateStep(StellarRenderGraph graph)
        {
            return graph.ReplaceAlpha(Inputs[0].Step, Inputs[1].Step);
        }
    }
}
