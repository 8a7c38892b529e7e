/*
 * Builds an outlines node from three inputs. It uses an edge detection algorithm, a depth distance
 * threshold, a normal threshold and a thickness multiplier, all fixed at construction.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizOutlinesStep : StellarVizStep
{
    private readonly StellarEdgeDetectionAlgorithm _algorithm;

    private readonly float _depthDistanceThreshold;

    private readonly float _normalThreshold;

    private readonly int _thicknessMultiplier;

    public StellarVizOutlinesStep(StellarEdgeDetectionAlgorithm algorithm, float depthDistanceThreshold, float normalThreshold, int thicknessMultiplier)
    {
        _algorithm = algorithm;
        _depthDistanceThreshold = depthDistanceThreshold;
        _normalThreshold = normalThreshold;
        _thicknessMultiplier = thicknessMultiplier;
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
        // Inputs 0, 1 and 2 are passed in index order ahead of the four settings, so at least
        // three inputs are needed.
        return graph.OutlinesStep(base.Inputs[0].Step, base.Inputs[1].Step, base.Inputs[2].Step, _algorithm, _depthDistanceThreshold, _normalThreshold, _thicknessMultiplier);
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.OUTLINE_ALIASING;
    }
}
