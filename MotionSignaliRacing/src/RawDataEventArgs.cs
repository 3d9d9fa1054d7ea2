/*
 * Carries one tick of converted telemetry from the memory-map reader to the motion handler.
 * iRacingMemoryMap fills a single reused instance through the properties and Set methods, then
 * passes it in its RawData event. The Set methods copy raw float samples into preallocated double
 * arrays: surge and sway are divided by standard gravity, and some channels have their sign
 * flipped.
 */
namespace Motion.Signal.iRacing
{
    using System;

    internal class RawDataEventArgs : EventArgs
    {
        private const double StandardGravity = 9.80665;

        internal int TickIncrement { get; set; }
        internal float Pitch { get; set; }
        internal float PitchInverted => -Pitch;

        internal float Roll { get; set; }
        internal float RollInverted => -Roll;

        /// <summary>
        /// Row 0 holds pitch rate, row 1 roll rate and row 2 vertical acceleration, as filled by
        /// iRacingMemoryMap, and each row has room for six samples.
        /// </summary>
        internal double[,] RoadVibrations;
        internal double[] SurgeDouble { get; set; }
        internal double[] SwayDouble { get; private set; }

        internal double[,] F1SuspensionVelocities;

        internal float Heave { get; set; }

        internal float EngineRpm { get; set; }
        internal float Speed { get; set; }
        internal int Gear { get; set; }

        internal RawDataEventArgs()
        {
            SwayDouble = new double[6];
            SurgeDouble = new double[6];

            RoadVibrations = new double[3, 6];
            F1SuspensionVelocities = new double[2, 6];
        }

        /// <summary>
        /// Each element is divided by 9.80665, so 19.6133 m/s² becomes 2.0. The data array must
        /// have no more than the six elements of SurgeDouble.
        /// </summary>
        internal void SetSurgeData(float[] data)
        {
            for (var i = 0; i < data.Length; i++)
            {
                SurgeDouble[i] = data[i] / StandardGravity;
            }
        }

        /// <summary>
        /// Same conversion as surge but with the sign flipped, so -9.80665 becomes 1.0.
        /// </summary>
        internal void SetSwayData(float[] data)
        {
            for (var i = 0; i < data.Length; i++)
            {
                SwayDouble[i] = -data[i] / StandardGravity;
            }
        }

        internal void SetRoadVibrations(int index, float[] data)
        {
            for (var i = 0; i < data.Length; i++)
            {
                RoadVibrations[index, i] = -data[i];
            }
        }

        /// <summary>
        /// Subtracts one g rather than negating, so a sample of 9.80665 at rest becomes 0 and
        /// 10.80665 becomes 1.0.
        /// </summary>
        internal void SetHeaveRoadVibrations(int index, float[] data)
        {
            for (var i = 0; i < data.Length; i++)
            {
                RoadVibrations[index, i] = data[i] - StandardGravity;
            }
        }

        internal void SetF1SuspensionVelocities(int index, float[] data)
        {
            for (var i = 0; i < data.Length; i++)
            {
                F1SuspensionVelocities[index, i] = data[i];
            }
        }
    }
}
