
/*
 * Combines two inputs through a binary math operation whose kind can be changed after creation.
 */
namespace Daldarix.Raytrace.Stellar.Adapter.Buffer
{
    public class StellarVizMath2Step : StellarVizStep    {
        private StellarMathOp2 _op;

        public StellarVizMath2Step(StellarVizStep input1, StellarVizStep input2, StellarMathOp2 op) : base(input1, input2)
        {
            _op = op;
        }

        public StellarMathOp2 Op
        {
            get => _op;
            // Uses as, so the live step is updated only when it exists and is a math-2 step;
            // otherwise just the field changes, and CreateStep reads it later.
            set
            {
                _op = value;
                (Step as StellarMath2Step)?.SetOperation(_op);
            }
        }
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
            return StellarStepType.Math2Step;
        }

        /// <summary>
        /// Operands go to the graph in input-list order, first then second, so swapping inputs
        /// swaps the operands.
        /// </summary>
        protected override StellarStep CreateStep(StellarRenderGraph graph)
        {
            return graph.Math2Step(Inputs[0].Step, Inputs[1].Step, _op);
        }
    }
}
