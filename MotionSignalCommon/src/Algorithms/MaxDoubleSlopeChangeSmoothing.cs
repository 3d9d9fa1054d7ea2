/*
 * Limits how fast the per-call step (slope) of a signal may change, using the bound in parameter
 * "A". The previous output and previous slope persist between calls, and both start at 0.
 */
namespace Motion.Signal.Common.Algorithms;

public class MaxDoubleSlopeChangeSmoothing : IAlgorithm
{
    public IAlgorithmDictionary<string, double> Parameters { get; }

    private double _previousCalculated;
    private double _previousSlope;

    /// <param name="aFactor">The Slope Change (in Position/Time)</param>
    public MaxDoubleSlopeChangeSmoothing(double aFactor)
    {
        Parameters = new AlgorithmParametersDictionary<string, double>
        {
            { "A", aFactor }
        };
    }

    public double Calculate(double actualValue)
    {
        // Measures how far the input is from the straight-line guess prev + slope. Example: prev
        // 10, slope 2, A 1, input 15 gives 3, which is over A, so the output is 10 + 3 = 13 and
        // the new slope is 3.
        var attenuation = actualValue - _previousCalculated - _previousSlope;
        double current;
        if (Math.Abs(attenuation) > Parameters["A"])
        {
            double slopeChange;
            if (attenuation > 0)
            {
                slopeChange = _previousSlope + Parameters["A"];
            }
            else
            {
                slopeChange = _previousSlope - Parameters["A"];
            }

            current = _previousCalculated + slopeChange;
        }
        else
        {
            current = actualValue;
        }

        // Stores the slope actually output, not the input's slope, so a limited step keeps
        // bounding later steps.
        _previousSlope = current - _previousCalculated;
        _previousCalculated = current;

        return current;
    }

}
