/*
 * Smooths a position stream with jump rejection and gain, tuned live through Parameters under the
 * keys A, B and C. Each Calculate compares the input with the last accepted smoothed value, moves
 * toward it by fraction A unless the jump exceeds C, and returns the result scaled by B, logging
 * each call at debug level.
 */
using Serilog;
using System;
using System.Linq;

namespace Motion.Signal.Common.Algorithms
{
    public class PositionSmoothing : IAlgorithm
    {
        private readonly double _aFactor = 0.5;  // 0.5 to 1.0  higher means more responsive-- more state maintained
        private readonly double _bFactor = 3.0;  // 3.0 to 5.0  higher means larger amplitude effect from hifreq
        private readonly double _deltaThreshold = 0.75;  // 0.75-2.0 higher means... squelch effects of consecutive same-sign hifreq jitter

        public IAlgorithmDictionary<string, double> Parameters { get; }

        /// <summary>
        /// Updated only on accepted samples, so an input that stays more than C away keeps
        /// returning this value times B.
        /// </summary>
        private double _previousCalculated = 0.0;

        public PositionSmoothing()
        {
            //  Initialize the paramaters dictionary
            Parameters = new AlgorithmParametersDictionary<string, double>
            {
                { "A", _aFactor },
                { "B", _bFactor },
                { "C", _deltaThreshold }
            };
        }

        public double Calculate( double actualPosition )
        {
            // Example with the defaults: from 0, input 0.5 stores 0.25 and returns 0.75; a
            // following input of 2.0 is a jump of 1.75 and is rejected, returning 0.75 again.
            double deltaPosition = actualPosition - _previousCalculated;
            double simpleFilterPosition;
            if (Math.Abs(deltaPosition) > Parameters["C"])
                simpleFilterPosition = _previousCalculated;
            else
            {
                simpleFilterPosition = _previousCalculated + (deltaPosition * Parameters["A"]);
                _previousCalculated = simpleFilterPosition;
            }

            double returnPosition = simpleFilterPosition * Parameters["B"];

            BranelorLogger.BranelorLog.HighFreqLog.Debug($"Actual : {actualPosition}, calculated: {returnPosition}, A: {Parameters["A"]}, B:{Parameters["B"]}");
            return returnPosition;
        }
    }
}
