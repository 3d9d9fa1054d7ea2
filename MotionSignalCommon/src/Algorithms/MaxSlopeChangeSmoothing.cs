/*
 * Limits each output to at most parameter "A" away from the previous output. The previous output
 * starts at 0, so early calls ramp up from zero.
 */
namespace Motion.Signal.Common.Algorithms;

public class MaxSlopeChangeSmoothing : IAlgorithm
{
    public IAlgorithmDictionary<string, double> Parameters { get; }

    private double _previousCalculated;

    /// <param name="aFactor">The Slope Change (in Position/Time)</param>
    public MaxSlopeChangeSmoothing(double aFactor)
    {
        Parameters = new AlgorithmParametersDictionary<string, double>
        {
            { "A", aFactor }
        };
    }

    public double Calculate(double actualValue)
    {
        // Example with A 2 and a steady input of 5 from a start of 0: the outputs are 2, then 4,
        // then 5.
        double attenuation = actualValue - _previousCalculated;
        double current;
        if (Math.Abs(attenuation) > Parameters["A"])
        {
            if (attenuation > 0)
            {
                current = _previousCalculated + Parameters["A"];
            }
            else
            {
                current = _previousCalculated - Parameters["A"];
            }
        }
        else
        {
            current = actualValue;
        }
        _previousCalculated = current;

        return current;
    }
}
