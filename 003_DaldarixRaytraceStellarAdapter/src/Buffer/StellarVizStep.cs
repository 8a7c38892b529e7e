
/*
 * Abstract base for a node in a Stellar render graph: each subclass names its step type, which
 * fixes how many input slots it has, and builds its step. AddToRenderGraph stores that step, and
 * InputsAreReady reports whether every assigned input has already done so.
 */
namespace Daldarix.Raytrace.Stellar.Adapter.Buffer
{
	public abstract class StellarVizStep
	{
		protected abstract StellarStepType GetStepType();
		protected abstract StellarStep CreateStep(StellarRenderGraph graph);

		public abstract override bool Equals(object other);

		public StellarStep Step { get; private set; }
		public StellarVizStep[] Inputs { get; protected set; }

		public StellarVizStep()
		{
			Initialize();
		}

		private void Initialize()
		{
			// GetStepType runs from the base constructor, before any subclass constructor body.
			Inputs = new StellarVizStep[StellarStep.InputCount(GetStepType())];
		}

		public StellarVizStep(params StellarVizStep[] inputs) : this()
		{
			for (var i = 0; i < inputs.Length; i++)
			{
				Inputs[i] = inputs[i];
			}
		}

		public void AddToRenderGraph(StellarRenderGraph graph)
		{
			Step = CreateStep(graph);
		}

		public void SetInput(StellarVizStep input, int inputIndex = 0)
		{
			if (inputIndex >= Inputs.Length)
			{
				throw new System.ArgumentOutOfRangeException(nameof(inputIndex),
					"inputIndex exceeds the amount of inputs for this step");
			}

			Inputs[inputIndex] = input;
		}

		public virtual bool InputsAreReady()
		{
			for (var i = 0; i < Inputs.Length; i++)
			{
				// Unassigned inputs count as ready; only assigned inputs without a step block.
				if (Inputs[i] != null && Inputs[i].Step == null)
				{
					return false;
				}
			}

			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
