/*
 * Converts actuator limits into wheel-travel units and derives from them the largest platform
 * pitch, roll and heave. The constructor multiplies each actuator's minimum, maximum and stance by
 * its travel ratio and then calls CalculateMaxMotion. That method takes the smallest up-or-down
 * room from stance across the first four actuators and turns it into angles through Wheelbase and
 * Track.
 */
using System;

namespace Motion.Signal.Common
{
    public class PlatformSettings
    {
        public double PostConfiguration { get; set; }
        public double Wheelbase { get; set; }
        public double Track { get; set; }

        public double[] MinimumPositions { get; private set; }
        public double[] MaximumPositions { get; private set; }
        public double[] StancePositions { get; private set; }
        public double[] WheelToActuatorTravelRatio { get; private set; }

        public double MaxPitch { get; private set; }
        public double MaxRoll { get; private set; }
        public double MaxDeltaHeave { get; private set; }
        public MotionSettings MotionSettings { get; set; }
        public SmoothingSettings SmoothingSettings { get; set; }
        public HighFrequencySettings HighFrequencySettings { get; set; }
        public bool PublishDiagnostics { get; set; }
        public int[] UdpPort { get; set; }

        public double PitchPercent { get; set; }
        public double RollPercent { get; set; }
        public double PitchRollPercent { get; set; }
        public double HeavePercent { get; set; }
        
        public PlatformSettings(double[] actuatorsMinimum, double[] actuatorsMaximum, double[] actuatorsStance,
            double[] ratios)
        {
            // All four input arrays are indexed up to ratios.Length, so the others must be at
            // least that long.
            var size = ratios.Length;
            MinimumPositions = new double[size];
            MaximumPositions = new double[size];
            StancePositions = new double[size];
            WheelToActuatorTravelRatio = new double[size];


            for (var index = 0; index < ratios.Length; index++)
            {
                MinimumPositions[index] = actuatorsMinimum[index] * ratios[index];
                MaximumPositions[index] = actuatorsMaximum[index] * ratios[index];
                StancePositions[index] = actuatorsStance[index] * ratios[index];
                WheelToActuatorTravelRatio[index] = ratios[index];
            }

            // Wheelbase and Track are still 0 during construction, so MaxPitch and MaxRoll come
            // out NaN here. Call CalculateMaxMotion again once both are set.
            CalculateMaxMotion();
        }

        public void CalculateMaxMotion()
        {
            var minLimit = double.MaxValue;
            double rad;
            // Only the first four actuators are considered, so the arrays need at least four
            // entries.
            for (var index = 0; index < 4; index++)
            {
                var halfTravel = CalculateHalfTravel(index);
                if (halfTravel < minLimit)
                {
                    minLimit = halfTravel;
                }
            }
            
            // One end rises and the other falls by the smallest half-travel, so the height
            // difference over the wheelbase is 2 * minLimit. For example, minLimit 50 and
            // Wheelbase 2500 give asin(0.04), about 2.29 degrees. If 2 * minLimit exceeds the
            // length, Asin returns NaN.
            rad = Math.Asin((minLimit * 2) / Wheelbase);
            MaxPitch = rad * 180 / Math.PI;

            rad = Math.Asin((minLimit * 2) / Track);
            MaxRoll = rad * 180 / Math.PI;
            
            MaxDeltaHeave = minLimit;
            BranelorLogger.BranelorLog.Log.Debug($"Max values at 100%, pitch: {MaxPitch}, roll: {MaxRoll} & heave: {MaxDeltaHeave}");
        }

        private double CalculateHalfTravel(int actuatorIndex)
        {
            // This is the room to move up and down from stance, and the smaller value is kept so
            // motion stays symmetric. For example, min 0, max 100 and stance 40 give 60 up and 40
            // down, so the result is 40.
            var statusUp = MaximumPositions[actuatorIndex] - StancePositions[actuatorIndex];
            var statusDown = StancePositions[actuatorIndex] - MinimumPositions[actuatorIndex];
            return (Math.Min(statusUp, statusDown));
        }
    }
}
