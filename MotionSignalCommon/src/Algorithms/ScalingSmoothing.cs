/*
 * Scales a velocity by a single gain, the parameter A.
 */
namespace Motion.Signal.Common.Algorithms
{
    public class ScalingSmoothing : IAlgorithm
    {
        public IAlgorithmDictionary<string, double> Parameters { get; }

        public ScalingSmoothing(double aFactor)
        {
            Parameters = new AlgorithmParametersDictionary<string,double>
            {
                {"A", aFactor}
            };
        }

        public double Calculate(double actualVelocity)
        {
            // A is read from Parameters on every call, so changing it takes effect on the next
            // sample; with A = 0.5, an input of 4 gives 2.
            return Parameters["A"] * actualVelocity;
        }
    }
}
