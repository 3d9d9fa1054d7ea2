/*
 * Holds back brief sign flips in a velocity signal. While the run of same-sign samples is shorter
 * than A, an opposite-sign sample is replaced by the previous output. Once the run reaches A, the
 * new sign is accepted and the count restarts at 1.
 */
namespace Motion.Signal.Common.Algorithms
{
    public class SignChangeSmoothing : IAlgorithm
    {
        /// <summary>
        /// Starts as positive, so a negative first sample with A above 0 returns the initial
        /// previous output of 0.
        /// </summary>
        private bool _isCurrentSignPositive = true;
        private double _previousCalculated;
        private int _numberOfPointsWithSameSign;
        public IAlgorithmDictionary<string,double> Parameters { get; }

        public SignChangeSmoothing(double aFactor, double bFactor)
        {
            Parameters = new AlgorithmParametersDictionary<string,double>
            {
                {"A", aFactor}
            };
        }
        
        public double Calculate(double actualVelocity)
        {
            var newCalculated = actualVelocity;
            // Zero counts as positive; NaN fails the comparison and counts as negative.
            var actualSignIsNegative = !(actualVelocity >= 0);
            if (_isCurrentSignPositive)
            {
                if (!actualSignIsNegative)
                {
                    _numberOfPointsWithSameSign++;
                }
                else if (_numberOfPointsWithSameSign < Parameters["A"])
                {
                    newCalculated = _previousCalculated;
                    _numberOfPointsWithSameSign++;
                }
                else
                {
                    _isCurrentSignPositive = false;
                    _numberOfPointsWithSameSign = 1;
                }
            }
            else
            {
                if (actualSignIsNegative)
                {
                    _numberOfPointsWithSameSign++;
                }
                else if (_numberOfPointsWithSameSign < Parameters["A"])
                {
                    newCalculated = _previousCalculated;
                    _numberOfPointsWithSameSign++;
                }
                else
                {
                    _isCurrentSignPositive = true;
                    _numberOfPointsWithSameSign = 1;
                }
            }
            // Stores the output rather than the input, so consecutive held samples all repeat the
            // last accepted value.
            _previousCalculated = newCalculated;
            return newCalculated;
        }
    }
}
